// Stand-in for Android.Support.V4.Content.ContextCompat (Xamarin.Android.Support.v4): drawables and colours of the
// app's resources.
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
	public partial class ContextCompat : Java.Lang.Object
	{
		public static Drawable GetDrawable(Context context, int id)
		{
			return context.Resources.GetDrawable(id);
		}

		public static int GetColor(Context context, int id)
		{
			return context.Resources.GetColor(id).ToArgb();
		}
	}
}
