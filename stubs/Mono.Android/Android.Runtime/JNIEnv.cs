// Stand-in for Android's Android.Runtime.JNIEnv (Mono.Android). There is no Java VM here: the
// environment handle is null, and the native stand-ins do not use it.
using System;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		public static IntPtr Handle => IntPtr.Zero;
	}
}
