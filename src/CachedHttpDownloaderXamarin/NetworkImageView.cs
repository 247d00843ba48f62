/*
 * Shows an image fetched from a URL in a layout that puts a centered progress spinner over an
 * ImageView, decoding each download to the view's current size. Setting Url clears the picture,
 * cancels this view's earlier request on a background task and calls LoadImageIfNecessary, which
 * also runs whenever layout reports changed bounds. Decoded bitmaps go into one static LRU cache
 * that every instance shares, keyed by width, height and URL, so another view of the same size
 * reuses them without decoding again. The _ProcessingImage flag stops a second request from
 * starting while one is pending, and view changes from background callbacks are posted through
 * MiscUtils.RunOnUIThread.
 */
using System;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using SelreBex.MiscUtilsXamarin;
using Serilog;
using Log = Serilog.Log;

namespace SelreBex.CachedHttpDownloaderXamarin
{
	public class NetworkImageView : RelativeLayout
	{
        private readonly string TAG = "NetworkImageView";
        private string _Url;
		private bool _ProcessingImage;

		/// <summary>
		/// The cache budget is this many full screens of 4-byte pixels, in the same units as the
		/// ByteCount passed to Add; a 1080 by 1920 display gives 2 * 1080 * 1920 * 4 = 16,588,800.
		/// </summary>
		private static int NUM_SCREEN_PIXELS_CACHED = 2;
		private static LRUCache<string, Bitmap> _LruCache;
		private static object decodeLock = new object ();

		/// <summary>
		/// Runs once, before the first instance or static call, so the cache exists before any
		/// lookup; GetRealSize gives the full display size in pixels.
		/// </summary>
		static NetworkImageView() {
			var wm = Android.App.Application.Context.GetSystemService("window").JavaCast<Android.Views.IWindowManager>();
			var display = wm.DefaultDisplay;
			Point displaySize = new Point();
			display.GetRealSize (displaySize);
			_LruCache = new LRUCache<string, Bitmap> (NUM_SCREEN_PIXELS_CACHED * displaySize.X * displaySize.Y * 4);
		}

		public NetworkImageView (Context context) : base (context)
		{
			this.Image = new ImageView (context);
			ActivityIndicator = new ProgressBar (context, null, Android.Resource.Attribute.ProgressBarStyle);
			AddViews ();
		}

		public NetworkImageView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			this.Image = new ImageView (context, attrs);
			ActivityIndicator = new ProgressBar (context, null, Android.Resource.Attribute.ProgressBarStyle);
			AddViews ();
		}

		public NetworkImageView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			this.Image = new ImageView (context, attrs, defStyle);
			ActivityIndicator = new ProgressBar (context, null, Android.Resource.Attribute.ProgressBarStyle);
			AddViews ();
		}

		/// <summary>
		/// Empties the cache for every instance at once, then asks both the .NET and the Java
		/// collector to run.
		/// </summary>
		public static void ClearCache() {
			_LruCache.Clear ();
			System.GC.Collect ();
			Java.Lang.JavaSystem.Gc ();
		}

		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			base.OnLayout (changed, l, t, r, b);
			// Only a change of bounds matters, because the cache key and decode size depend on
			// Width and Height.
			if (changed) {
				LoadImageIfNecessary ();
			}
		}

		private void LoadImageIfNecessary() {
			Bitmap img = null;

			var url = _Url;
			// An unmeasured view has nothing to size the decode by; the next layout with changed
			// bounds calls back in.
			if (Width == 0 && Height == 0) {
				return;
			}
			if (url == null || _ProcessingImage) {
				return;
			}
            var cacheKey = GetCacheKey(url, Width, Height);
			// On a hit no download runs; the post re-checks _Url because Url may change before it
			// runs, and a zero Handle means the Java view is gone.
			if (_LruCache.TryGetValue (cacheKey, out img)) {
				BitmapDrawable d = Image.Drawable as BitmapDrawable;
				if (d != null && d.Bitmap == img) {
					return;
				}
				MiscUtils.RunOnUIThread (() => { 
					if (_Url == url && Image.Handle != IntPtr.Zero) {
						Image.SetImageBitmap (img);
					}
				});
				return;
			} else {
				MiscUtils.RunOnUIThread (() => {
					ActivityIndicator.Visibility = Android.Views.ViewStates.Visible;
				});
			}

			_ProcessingImage = true;
			// Passing this as owner lets the Url setter cancel the request with
			// CancelDownload(this).
			CachedHttpDownloader.DownloadUrl (url, CachedHttpDownloader.Priority.Normal, CachedHttpDownloader.CachingPolicy.ReturnCachedThenLatest, this, (response) => {
				if (response.Content != null) {
					try {
						// The key is checked again because another view of the same size may have
						// filled it while this download ran.
						if (!_LruCache.TryGetValue (cacheKey, out img)) {
							img = GetBitmapOfSize (response.Content, Width, Height);
							// A null bitmap means the bytes could not be decoded; clearing the
							// flag lets a later layout or Url change try again.
							if (img == null) {
								_ProcessingImage = false;
								MiscUtils.RunOnUIThread (() => ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible);
								return;
							}
							// The cropped copy replaces the square bitmap, so the cache holds the
							// cropped one; IsCircleCrop is read only here, not on a cache hit.
							if (IsCircleCrop) {
								var c = CircleCropBitmap (img);
								img.Dispose ();
								img = c;
							}
                            _LruCache.Add(cacheKey, img, img.ByteCount);
						}

						BitmapDrawable d = Image.Drawable as BitmapDrawable;
						if (d != null && d.Bitmap == img) {
							_ProcessingImage = false;
							MiscUtils.RunOnUIThread(() => { 
							    ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible;
							});
							return;
						}
						// The flag is cleared inside the post, so no new load starts before the
						// bitmap is set.
						MiscUtils.RunOnUIThread (() => { 
							if (_Url == url && Image.Handle != IntPtr.Zero) {
								Image.SetImageBitmap (img);
								ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible;
							}
							_ProcessingImage = false;
						});
					} catch (Exception ex) {
						_ProcessingImage = false;
						MiscUtils.RunOnUIThread (() => ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible);
                        Log.ForContext("TAG", TAG).Error(ex, "Download image error");
						// The flag and spinner are reset before the exception is logged and
						// rethrown to the downloader.
						throw;
					}

				} else {
					_ProcessingImage = false;
					MiscUtils.RunOnUIThread (() => ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible);
				}
			});
		}

		/// <summary>
		/// The static lock lets only one decode run at a time across all views. With both limits
		/// zero the full image is decoded as RGB_565; otherwise a bounds-only pass reads the size,
		/// a power-of-two sample size shrinks the real decode, and a final scale trims what is
		/// still too large.
		/// </summary>
		private static Bitmap GetBitmapOfSize(byte[] data, int maxWidth, int maxHeight) {
			lock (decodeLock) {
			    BitmapFactory.Options opts = new BitmapFactory.Options ();
			    opts.InMutable = false;
			    Bitmap result = null;
			    if (maxWidth == 0 && maxHeight == 0) {
				    opts.InPreferredConfig = Bitmap.Config.Rgb565;
				    result = BitmapFactory.DecodeByteArray (data, 0, data.Length, opts);
			    } else {
				    opts.InJustDecodeBounds = true;
				    BitmapFactory.DecodeByteArray (data, 0, data.Length, opts);
				    int w = opts.OutWidth;
				    int h = opts.OutHeight;
				    // For a 4000 by 3000 image in an 800 by 800 view this gives 1066 by 800, so
				    // both sides cover the view.
				    int desiredWidth = GetResizedDimension (maxWidth, maxHeight, w, h);
				    int desiredHeight = GetResizedDimension (maxHeight, maxWidth, h, w);
				    opts.InJustDecodeBounds = false;
				    // For the same case the ratios are both 3.75, giving a sample size of 2 and a
				    // 2000 by 1500 decode, which is then scaled to 1066 by 800.
				    opts.InSampleSize = FindBestSampleSize (w, h, desiredWidth, desiredHeight);
				    Bitmap sampled = BitmapFactory.DecodeByteArray (data, 0, data.Length, opts);
				    if (sampled != null && (sampled.Width > desiredWidth || sampled.Height > desiredHeight)) {
					    result = Bitmap.CreateScaledBitmap (sampled, desiredWidth, desiredHeight, true);
					    sampled.Recycle ();
					    sampled.Dispose ();
					    sampled = null;
				    } else {
					    result = sampled;
				    }
			    }
			    return result;
			}
		}

		/// <summary>
		/// Picks the largest power of two not above the smaller ratio, so the sampled image stays
		/// at least the desired size on both sides; any ratio under 2 gives 1.
		/// </summary>
		private static int FindBestSampleSize(int actualWidth, int actualHeight, int desiredWidth, int desiredHeight) {
			double wr = (double)actualWidth / desiredWidth;
			double hr = (double)actualHeight / desiredHeight;
			double ratio = Math.Min (wr, hr);
			float n = 1.0f;
			while ((n * 2) <= ratio) {
				n *= 2;
			}
			return (int)n;
		}

		/// <summary>
		/// Called once per axis with the arguments swapped. If both limits are zero the actual size
		/// is kept; if only one is zero the other limit drives the result; otherwise the primary
		/// side grows until the other side reaches its limit, filling the box instead of fitting in
		/// it.
		/// </summary>
		private static int GetResizedDimension(int maxPrimary, int maxSecondary, int actualPrimary, int actualSecondary) {
			if (maxPrimary == 0 && maxSecondary == 0) {
				return actualPrimary;
			}
			double ratio;
			if (maxPrimary == 0) {
				ratio = (double)maxSecondary / (double)actualSecondary;
				return (int)(actualPrimary * ratio);
			}
			if (maxSecondary == 0) {
				return maxPrimary;
			}
			ratio = (double)actualSecondary / (double)actualPrimary;
			int resized = maxPrimary;
			if ((resized * ratio) < maxSecondary) {
				resized = (int)((double)maxSecondary / ratio);
			}
			return resized;
		}

		public ProgressBar ActivityIndicator { get; set; }
		public ImageView Image { get; set; }
		public bool IsCircleCrop { get; set; }

		/// <summary>
		/// Needs Image and ActivityIndicator set first; the spinner is added second so it draws
		/// above the image.
		/// </summary>
		private void AddViews() {
			Image.SetScaleType (ImageView.ScaleType.CenterCrop);
			RelativeLayout.LayoutParams imageLayoutParams = new RelativeLayout.LayoutParams (LayoutParams.MatchParent, LayoutParams.MatchParent);
			imageLayoutParams.AddRule(LayoutRules.CenterInParent);
			AddView (Image, imageLayoutParams);

			RelativeLayout.LayoutParams indicatorLayoutParams = new RelativeLayout.LayoutParams (LayoutParams.WrapContent, LayoutParams.WrapContent);
			indicatorLayoutParams.AddRule (LayoutRules.CenterInParent);
			AddView (ActivityIndicator, indicatorLayoutParams);
			ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible;
			IsCircleCrop = false;
		}

		/// <summary>
		/// Draws the source through a shader into a circle centered in an ARGB_8888 copy, leaving
		/// the corners transparent; a 100 by 80 bitmap gets a radius of 39.5 centered at 50, 40.
		/// </summary>
		private Bitmap CircleCropBitmap(Bitmap bitmap) {
			float x = bitmap.Width;
			float y = bitmap.Height;

			Bitmap cropedBitmap = Bitmap.CreateBitmap ((int)x, (int)y, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas (cropedBitmap);
			BitmapShader shader = new BitmapShader (bitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
			Paint paint = new Paint (PaintFlags.AntiAlias);
			paint.SetShader (shader);

			canvas.DrawCircle (x / 2, y / 2, (Math.Min (x, y) - 1) / 2, paint);

			return cropedBitmap;
		}

		public string Url {
			get {
				return _Url;
			}
			set {
				// Setting the same non-empty URL again does nothing, so no reload starts.
				if (!String.IsNullOrEmpty (_Url) && _Url.Equals (value)) {
					return;
				}
				var oldUrl = _Url;
				_Url = value;
				Image.SetImageBitmap (null);
				ActivityIndicator.Visibility = Android.Views.ViewStates.Invisible;

                // Cancelling the old request and clearing the flag comes first, or
                // LoadImageIfNecessary would see the old request still pending and return.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (oldUrl != null)
                        {
                            CachedHttpDownloader.CancelDownload(this);
                            _ProcessingImage = false;
                        }

                        LoadImageIfNecessary();
                    }
                    catch (Exception ex)
                    {
                        _ProcessingImage = false;
                        _Url = string.Empty;
                        Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                    }
                });
            }
		}

        /// <summary>
        /// Width 300, height 200 and URL u give "#300#200#u", so one URL decoded at two sizes has
        /// two entries.
        /// </summary>
        private string GetCacheKey(string url, int maxWidth, int maxHeight) {
            return string.Format("#{0}#{1}#{2}", maxWidth, maxHeight, url);
        }

    }
}
