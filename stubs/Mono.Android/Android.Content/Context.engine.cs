// Stand-in for Android's Android.Content.Context (Mono.Android): only ApplicationInfo.
// Provisional: the base stand-in owns Context.
namespace Android.Content
{
	public partial class Context : Java.Lang.Object
	{
		Android.Content.PM.ApplicationInfo _ApplicationInfo;

		public virtual Android.Content.PM.ApplicationInfo ApplicationInfo
		{
			get { return _ApplicationInfo ?? (_ApplicationInfo = new Android.Content.PM.ApplicationInfo()); }
		}
	}
}
