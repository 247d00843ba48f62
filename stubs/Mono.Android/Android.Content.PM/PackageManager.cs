// Stand-in for Android's Android.Content.PM.ApplicationInfo and PackageManager: the installed
// app's package name, label and folders, read from the AndroidManifest.xml beside the app.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	public partial class ApplicationInfo : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly Lazy<ApplicationInfo> _Current = new Lazy<ApplicationInfo>(Read);

		public static ApplicationInfo Current
		{
			get { return _Current.Value; }
		}

		public string PackageName { get; set; }

		/// <summary>The label as the manifest writes it: literal text, or "@string/name".</summary>
		public string Label { get; set; }

		/// <summary>The label's string resource id, 0 when the label is literal text.</summary>
		public int LabelRes
		{
			get {
				if (Label == null || !Label.StartsWith("@string/", StringComparison.Ordinal))
					return 0;
				return Android.Content.Res.Resources.System.GetIdentifier(Label.Substring("@string/".Length), "string", PackageName);
			}
		}

		/// <summary>The app's data folder: the device's data folder.</summary>
		public string DataDir
		{
			get { return Android.App.Application.DeviceDataDir; }
		}

		/// <summary>Where the app's native libraries (libFacePaintSDK.so) sit: the app's base directory.</summary>
		public string NativeLibraryDir
		{
			get { return Android.StandIn.DeviceState.AppFolder.TrimEnd(Path.DirectorySeparatorChar); }
		}

		/// <summary>The manifest: env ANDROID_MANIFEST, else AndroidManifest.xml in the app's base directory.</summary>
		public static string ManifestPath
		{
			get { return Android.StandIn.DeviceState.InAppFolder("ANDROID_MANIFEST", "AndroidManifest.xml"); }
		}

		static ApplicationInfo Read()
		{
			var info = new ApplicationInfo();
			var path = ManifestPath;
			if (File.Exists(path)) {
				var root = XDocument.Load(path).Root;
				info.PackageName = (string)root.Attribute("package");
				var application = root.Element("application");
				if (application != null)
					info.Label = (string)application.Attribute(AndroidNs + "label");
			}
			if (string.IsNullOrEmpty(info.PackageName)) {
				var entry = System.Reflection.Assembly.GetEntryAssembly();
				info.PackageName = entry == null ? "app" : entry.GetName().Name;
			}
			return info;
		}
	}

	public partial class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>The label text: the literal label, its string resource, else the package name.</summary>
		public string GetApplicationLabel(ApplicationInfo info)
		{
			var res = info.LabelRes;
			if (res != 0)
				return Android.Content.Res.Resources.System.GetString(res);
			if (!string.IsNullOrEmpty(info.Label) && !info.Label.StartsWith("@", StringComparison.Ordinal))
				return info.Label;
			return info.PackageName;
		}
	}
}
