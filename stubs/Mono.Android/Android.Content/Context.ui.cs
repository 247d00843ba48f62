// Stand-in for the UI part of Android's Android.Content.Context (Mono.Android): styled attributes and the
// UI system services (layout inflater, notifications, window manager).
using Android.App;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Content
{
	public partial class Context
	{
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs)
		{
			return new TypedArray(set, attrs);
		}

		static NotificationManager notificationManager;
		static WindowManagerImpl windowManager;

		/// <summary>The UI services GetSystemService hands out; null for others.</summary>
		protected Java.Lang.Object UiSystemService(string name)
		{
			switch (name)
			{
				case LayoutInflaterService: return LayoutInflater.From(this);
				case NotificationService: return notificationManager ?? (notificationManager = new NotificationManager());
				case WindowService: return windowManager ?? (windowManager = new WindowManagerImpl());
				default: return null;
			}
		}
	}
}
