// Stand-in for Android's Android.OS.Build: describes the phone the app runs on (a phone, not an
// emulator), plus StatFs and Environment for its storage.
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		IceCreamSandwich = 14,
		JellyBean = 16,
		JellyBeanMr1 = 17,
		JellyBeanMr2 = 18,
		Kitkat = 19,
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28,
	}

	public static partial class Build
	{
		public static readonly string Manufacturer = "Google";
		public static readonly string Model = "Pixel 3";
		public static readonly string Device = "blueline";
		public static readonly string Product = "blueline";
		public static readonly string Hardware = "blueline";
		public static readonly string Fingerprint = "google/blueline/blueline:9/PQ3A.190801.002/5670241:user/release-keys";

		public static partial class VERSION
		{
			public static readonly string Release = "9";
			public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.P;
		}
	}

	/// <summary>Stand-in for android.os.StatFs: the file system holding a path.</summary>
	public partial class StatFs : Java.Lang.Object
	{
		readonly System.IO.DriveInfo _Drive;

		public StatFs(string path)
		{
			System.IO.Directory.CreateDirectory(path);
			_Drive = new System.IO.DriveInfo(System.IO.Path.GetFullPath(path));
		}

		public long AvailableBytes
		{
			get { return _Drive.AvailableFreeSpace; }
		}

		public long TotalBytes
		{
			get { return _Drive.TotalSize; }
		}
	}

	/// <summary>Stand-in for android.os.Environment: the shared ("external") storage, a folder under the device's data folder.</summary>
	public static partial class Environment
	{
		public static Java.IO.File ExternalStorageDirectory
		{
			get {
				var dir = System.IO.Path.Combine(Android.App.Application.DeviceDataDir, "sdcard");
				System.IO.Directory.CreateDirectory(dir);
				return new Java.IO.File(dir);
			}
		}
	}
}
