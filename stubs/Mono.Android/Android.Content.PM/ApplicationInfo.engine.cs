// Stand-in for Android's Android.Content.PM.ApplicationInfo (Mono.Android): only NativeLibraryDir,
// the app's own folder, where the build puts libFacePaintSDK.so. Provisional: the base stand-in
// owns ApplicationInfo.
using System;

namespace Android.Content.PM
{
	public partial class ApplicationInfo : Java.Lang.Object
	{
		public string NativeLibraryDir { get; set; } = AppContext.BaseDirectory.TrimEnd('/');
	}
}
