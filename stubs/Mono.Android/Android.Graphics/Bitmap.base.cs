// Stand-in for Android's Android.Graphics.Bitmap: only what the base libraries call
// (ViewUtils.RecycleBitmap). The engine's Bitmap holds the pixels; where it declares Recycle and
// IsRecycled itself, this file gives way to it.
namespace Android.Graphics
{
	public partial class Bitmap : Java.Lang.Object
	{
		public bool IsRecycled { get; private set; }

		public void Recycle()
		{
			IsRecycled = true;
		}
	}
}
