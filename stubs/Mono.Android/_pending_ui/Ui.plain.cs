// Stand-in for Android's Android.App.NotificationManager.Cancel and Activity.Finish (Mono.Android),
// kept here only until the UI part of the stand-in (tag ui) is merged: it has the real ones
// (posted notifications, the activity back stack). Delete this file at that merge.
namespace Android.App
{
	public partial class NotificationManager : Java.Lang.Object
	{
		public void Cancel(int id)
		{
		}
	}

	public partial class Activity
	{
		public virtual void Finish()
		{
			IsFinishing = true;
		}
	}
}
