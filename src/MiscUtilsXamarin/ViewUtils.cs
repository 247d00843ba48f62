/*
 * Releases Android image memory ahead of garbage collection. One helper recycles an ImageView's
 * bitmap, and the other walks a view tree detaching and disposing drawables. Errors during the
 * walk are logged at debug level and swallowed.
 */
using System;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Content;
using Java.IO;

namespace SelreBex.MiscUtilsXamarin
{
	public static class ViewUtils
	{
		public static void RecycleBitmap(this ImageView imageView) {
			if (imageView == null) {
				return;
			}

			var drawable = imageView.Drawable as BitmapDrawable;
			if (drawable != null && drawable.Bitmap != null) {
				// A recycled bitmap cannot be drawn again, so the view must not display it
				// afterwards.
				drawable.Bitmap.Recycle ();
			}
		}

		public static void UnbindDrawables(View view)
		{
			try{
				if (view != null)
				{
					if (view.Background != null)
					{
						// Clearing the callback stops the drawable referring back to the view
						// before it is disposed.
						view.Background.Callback = null;
						view.Background.Dispose();
						view.Background = null;
					}

					var image = view as ImageView;
					var viewGroup = view as ViewGroup;

					if (image != null) {
						var imageDrawable = image.Drawable;
						image.SetImageDrawable (null);
						if (imageDrawable != null) {
							imageDrawable.Callback = null;
							imageDrawable.Dispose ();
							imageDrawable = null;
						}

						view.Dispose();
						view = null;
					} else if (viewGroup != null) {
						for (int i = 0; i < viewGroup.ChildCount; i++) {
							UnbindDrawables (viewGroup.GetChildAt (i));
						}

						// AdapterView does not support RemoveAllViews and throws, so its children
						// stay attached.
						if (!(viewGroup is AdapterView))
							viewGroup.RemoveAllViews ();
					}
				}
			}
			catch(Exception e)
			{
				Serilog.Log.ForContext("TAG","ViewUtils").Debug("UnbindDrawables exception: {e}",e.ToString());
			}
		}
	}
}
