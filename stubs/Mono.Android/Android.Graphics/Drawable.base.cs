// Stand-in for Android's Android.Graphics.Drawables.Drawable and BitmapDrawable: what a view
// draws, with the callback that ties it to its view.
namespace Android.Graphics.Drawables
{
	public partial class Drawable : Java.Lang.Object
	{
		public partial interface ICallback : Android.Runtime.IJavaObject
		{
		}

		public virtual ICallback Callback { get; set; }
	}

	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Android.Graphics.Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public BitmapDrawable(Android.Content.Res.Resources res, Android.Graphics.Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Android.Graphics.Bitmap Bitmap { get; private set; }
	}
}
