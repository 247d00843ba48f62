/*
 * Shows a video scaled to fill the whole view while keeping its aspect ratio, cropping whichever
 * side overflows. SetVideoDimentions stores the source size and requests a new layout pass.
 * OnMeasure then sizes the view larger than its available space on one axis and records an offset
 * that centers it. Layout shifts the assigned bounds by that offset before handing them to the
 * base class. Until both video dimensions are nonzero, the plain VideoView measurement is used.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace SelreBex.GarreRio
{
    public class CenterCropVideoView: VideoView
    {
        public CenterCropVideoView (Context context) : base (context)
        {
            Initialize ();
        }

        public CenterCropVideoView (Context context, IAttributeSet attrs) : base (context, attrs)
        {
            Initialize ();
        }

        public CenterCropVideoView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
        {
            Initialize ();
        }

        private void Initialize ()
        {
        }

        /// <summary>
        /// Takes the source size in pixels; cropping only starts once both values are nonzero.
        /// RequestLayout forces a new OnMeasure and Layout pass, so the new aspect ratio is
        /// applied.
        /// </summary>
        public void SetVideoDimentions(int w, int h)
        {
            videoWidth = w;
            videoHeight = h;
            RequestLayout ();
        }

        protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
        {
            if (videoWidth == 0 || videoHeight == 0)
            {
                // don't have the video source yet so don't bother trying
                // to lay it out since we don't know aspect ratio yet
                base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
                return;
            }

            int width = GetDefaultSize (0, widthMeasureSpec);
            int height = GetDefaultSize (0, heightMeasureSpec);

            SetMeasuredDimension (width, height);

            int viewWidth = GetDefaultSize (0, widthMeasureSpec);
            int viewHeight = GetDefaultSize (0, heightMeasureSpec);

            // Both ratios are height over width, so a larger value means relatively taller.
            // Example: a 1080x1920 view gives 1.78, and a 1920x1080 video gives 0.5625, which
            // takes the first branch.
            float viewAspectRatio = (float)viewHeight / viewWidth;
            float videoAspectRatio = (float)videoHeight / videoWidth;

            if (viewAspectRatio > videoAspectRatio)
            {
                // The video is relatively wider than the view: match the view's
                // height and let the sides overflow evenly.
                int scaledVideoWidthWithCrop = (int)(viewHeight / videoAspectRatio);

                SetMeasuredDimension (scaledVideoWidthWithCrop, viewHeight);

                if (scaledVideoWidthWithCrop != viewWidth)
                {
                    // Continuing the example: 1920 / 0.5625 gives a measured width of 3413. The
                    // offset is then -(3413 - 1080) / 2 = -1166, which moves the view left by half
                    // the overflow.
                    leftAdjustment = -(scaledVideoWidthWithCrop - viewWidth) / 2;
                }
                else
                {
                    leftAdjustment = 0;
                }

                topAdjustment = 0;
            }
            else
            {
                // The video is relatively taller than the view: match the view's
                // width and let the top and bottom overflow evenly.
                int scaledVideoHeightWithCrop = (int)(viewWidth * videoAspectRatio);
                SetMeasuredDimension (viewWidth, scaledVideoHeightWithCrop);

                if (scaledVideoHeightWithCrop != viewHeight)
                {
                    // Example: a 1080x1080 view and a 1080x1920 video give a measured height of
                    // 1080 * 1.78 = 1920. The offset is -(1920 - 1080) / 2 = -420.
                    topAdjustment = -(scaledVideoHeightWithCrop - viewHeight) / 2;
                }
                else
                {
                    topAdjustment = 0;
                }

                leftAdjustment = 0;
            }
        }

        /// <summary>
        /// Applies the offsets recorded by the latest OnMeasure to the bounds the parent assigns,
        /// so the oversized view hangs over its slot by the same amount on both sides.
        /// </summary>
        public override void Layout (int l, int t, int r, int b)
        {
            int updatedL = l;
            int updatedT = t;
            int updatedR = r;
            int updatedB = b;

            var layoutParams = LayoutParameters;
            if (layoutParams is RelativeLayout.LayoutParams)
            {
                var relativeParams = (RelativeLayout.LayoutParams)layoutParams;
                var relativeParamRules = relativeParams.GetRules ();
                var centerInParentMask = (int)LayoutRules.CenterInParent;
                var centerHorizontalMask = (int)LayoutRules.CenterHorizontal;
                var centerVerticalMask = (int)LayoutRules.CenterVertical;

                // When the RelativeLayout already centers the view on an axis, that rule has
                // already placed the oversized view, so the offset is skipped on that axis to
                // avoid shifting it twice. CenterInParent skips both axes.
                if (relativeParamRules [centerInParentMask] != RelativeLayout.True)
                {
                    if (relativeParamRules [centerHorizontalMask] != RelativeLayout.True &&
                        leftAdjustment != 0)
                    {
                        updatedL += leftAdjustment;
                        updatedR += leftAdjustment;
                    }

                    if (relativeParamRules [centerVerticalMask] != RelativeLayout.True &&
                        topAdjustment != 0)
                    {
                        updatedT += topAdjustment;
                        updatedB += topAdjustment;
                    }
                }
            }
            else
            {
                // Any other parent gets both offsets without conditions; an offset of zero leaves
                // the bounds unchanged.
                updatedL += leftAdjustment;
                updatedR += leftAdjustment;
                updatedT += topAdjustment;
                updatedB += topAdjustment;
            }


            base.Layout (updatedL, updatedT, updatedR, updatedB);
        }

        /// <summary>
        /// Pixel offsets that OnMeasure writes and Layout reads; both start at zero.
        /// </summary>
        private int leftAdjustment;
        private int topAdjustment;
        private int videoWidth;
        private int videoHeight;
    }
}
