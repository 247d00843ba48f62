// Stand-in for Android's Android.Provider.Settings.Secure (Mono.Android): the device's secure
// settings. ANDROID_ID is made once per device (64 random bits, in hex) and kept in the device's
// data folder, so it stays the same across starts.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Android.Provider
{
	public partial class Settings
	{
		public partial class Secure
		{
			public const string AndroidId = "android_id";

			static readonly object _Lock = new object();

			/// <summary>The setting's value, or null when the device has no such setting.</summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				lock (_Lock) {
					var dir = Path.Combine(Android.App.Application.DeviceDataDir, "settings", "secure");
					var path = Path.Combine(dir, name);
					if (File.Exists(path))
						return File.ReadAllText(path);
					if (name != AndroidId)
						return null;
					Directory.CreateDirectory(dir);
					var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
					File.WriteAllText(path, id);
					return id;
				}
			}
		}
	}
}
