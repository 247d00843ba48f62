// Stand-in for Android's Java.Lang.Object (Mono.Android): the base of every Java-side object.
using System;
using System.Threading;

namespace Java.Lang
{
	public partial class Object : IDisposable
	{
		static long nextHandle;

		public Object()
		{
			Handle = new IntPtr(Interlocked.Increment(ref nextHandle));
		}

		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
			// The transfer argument is ignored here and a zero handle gets a counter value; in
			// Mono.Android, transfer decides who owns the JNI reference.
			Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref nextHandle)) : handle;
		}

		public virtual IntPtr Handle { get; protected set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}
}
