// Stand-in for Android's Java.Lang.JavaSystem (java.lang.System, Mono.Android): loading native libraries.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Java.Lang
{
	public static partial class JavaSystem
	{
		/// <summary>
		/// Loads the native library at the path. A library of the same file name in the app's folder
		/// is taken first, since that is the copy DllImport binds to; missing both, it throws.
		/// </summary>
		public static void Load(string pathName)
		{
			string inAppFolder = Path.Combine(Android.StandIn.DeviceState.AppFolder, Path.GetFileName(pathName));
			NativeLibrary.Load(File.Exists(inAppFolder) ? inAppFolder : pathName);
		}
	}
}
