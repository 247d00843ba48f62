// Stand-in for Android's Android.App.Application: the app's process-wide context, and the
// device's data folder (env ANDROID_DATA_DIR) that its files, cache and preferences live in.
using System;
using System.Threading;

namespace Android.App
{
	public partial class Application : Android.Content.Context
	{
		static readonly object _Lock = new object();
		static Android.Content.Context _Context;

		public Application()
		{
			lock (_Lock)
				_Context = this;
		}

		public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
			lock (_Lock)
				_Context = this;
		}

		/// <summary>The application context: the app's Application once it is created, until then a plain one.</summary>
		public static Android.Content.Context Context
		{
			get {
				lock (_Lock) {
					if (_Context == null)
						_Context = new Application();
					return _Context;
				}
			}
		}

		/// <summary>
		/// The device's data folder: env ANDROID_DATA_DIR, else a folder under the temp dir. Read each time,
		/// so a test can point it at a folder of its own.
		/// </summary>
		public static string DeviceDataDir
		{
			get {
				var dir = System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "garrerio-device");
				dir = System.IO.Path.GetFullPath(dir);
				System.IO.Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The context of the main loop (the UI thread), for posting work to it.</summary>
		public static SynchronizationContext SynchronizationContext
		{
			get { return new Android.OS.LooperSynchronizationContext(Android.OS.Looper.MainLooper); }
		}

		public virtual void OnCreate()
		{
		}

		public virtual void OnLowMemory()
		{
		}
	}
}
