/*
 * Turns Android storage locations into path strings, reading them from the application context
 * captured once when the class loads. Some methods share a source: offline and private data both
 * give the files directory, and public and resource data both give the application data directory.
 */
using System;
using System.IO;
using Android.Content;

namespace SelreBex.MiscUtilsXamarin
{
	public static class FileSystemUtils
	{
		private static readonly Context _Context = Android.App.Application.Context;

		public static string GetAssetDir() {
			return String.Empty;
		}

		public static string GetCacheDir() {
			return _Context.CacheDir.Path;
		}

		public static string GetOfflineDataDir() {
			return _Context.FilesDir.Path;
		}

		public static string GetTemporaryDataPath() {
			return System.IO.Path.GetTempPath ();
		}

		public static string PathForTemporaryFile(string file) {
			// If file is a rooted path, Path.Combine returns it unchanged instead of placing it
			// under the temp directory.
			return System.IO.Path.Combine (GetTemporaryDataPath (), file);
		}

		public static string GetPublicDataPath() {
			return _Context.ApplicationInfo.DataDir;
		}

		public static string GetPrivateDataPath() {
			return _Context.FilesDir.Path;
		}

		public static string GetResourceDataPath() {
			return _Context.ApplicationInfo.DataDir;
		}

		public static string GetExternalCacheDir() {
			return _Context.ExternalCacheDir.Path;
		}
	}
}
