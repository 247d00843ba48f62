using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SelreBex.MiscUtilsXamarin
{
    /// <summary>
    /// Scales the video to fill its bounds while keeping aspect ratio, then shifts the layout so
    /// the overflow is split evenly on both sides.
    /// </summary>
    public class CenterCropVideoView : VideoView
    {
        /// <summary>
        /// When cropping, this will be the amount of space that will be removed from the left of the layout (if negative then it means add space)
        /// </summary>
        int leftAdjustment;

        /// <summary>
        /// When cropping, this will be the amount of space that will be removed from the top of the layout (if negative then it means add space)
        /// </summary>
        int topAdjustment;

        /// <summary>
        /// The orignal media size that will b center cropped
        /// </summary>
        int videoWidth;

        /// <summary>
        /// The original media size that will be center cropped
        /// </summary>
        int videoHeight;


        public CenterCropVideoView(Context context)
            : base(context)
        {
            Initialize();
        }

        public CenterCropVideoView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public CenterCropVideoView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            
        }

        /// <summary>
        /// Set the original video dimensions prior to any measuring.  The can come from the video and/or server
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public void SetVideoDimentions(int w, int h)
        {
            // Zero for either dimension makes OnMeasure fall back to normal VideoView sizing.
            videoWidth = w;
            videoHeight = h;

            // height will never get call with out width, so we only need to call it once here
            this.RequestLayout();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // There isn't a gaurrentee that the video dimensions will be available, in which case
            // we just pass the original parameters
            if (videoWidth == 0 || videoHeight == 0)
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
                return;
            }

            // get the original measurements
            int measuredWidth = GetDefaultSize(0, widthMeasureSpec);
            int measuredHeight = GetDefaultSize(0, heightMeasureSpec);

            // set the default measured dimensions first
            base.SetMeasuredDimension(measuredWidth, measuredHeight);

            int w = GetDefaultSize(0, widthMeasureSpec);
            int h = GetDefaultSize(0, heightMeasureSpec);

            // Both ratios are height over width; a taller layout than video means the width must
            // grow and the sides get cropped.
            var scaledLayoutRatio = (float)h / (float)w;
            float scaledVideoRatio = (float)videoHeight / (float)videoWidth;

            // decide if we will crop the top/left (which will be cropping the height), or will it be the the left/right (cropping the width).
            if (scaledLayoutRatio > scaledVideoRatio)
            {
                // Will crop left/right

                // from the new video ratio, get the dimesions for the video
                int newWidth = (int)(h / scaledVideoRatio);
                base.SetMeasuredDimension(newWidth, h);

                // figure out how much wee need to adjust the layout so that it the media is nicely cropped
                if (newWidth != measuredWidth)
                {
                    // Negative so the wider view moves left by half its overflow and stays
                    // centered.
                    leftAdjustment = -(newWidth - measuredWidth) / 2;
                }

                topAdjustment = 0;
            }
            else
            {
                // Will crop top/bottom

                // from the new video ratio, get the dimesions for the video
                int newHeight = (int)(scaledVideoRatio * measuredWidth);
                base.SetMeasuredDimension(measuredWidth, newHeight);

                // figure out how much wee need to adjust the layout so that it the media is nicely cropped
                if (newHeight != h)
                {
                    topAdjustment = -(newHeight - h) / 2;
                }
                leftAdjustment = 0;
            }
        }

        // shifts the layout position so that the view will be center cropped
        public override void Layout(int l, int t, int r, int b)
        {
            int left = l;
            int top = t;
            int right = r;
            int bottom = b;

            // apply the necessary adjustment to make this view cropped
            RelativeLayout.LayoutParams p = LayoutParameters as RelativeLayout.LayoutParams;
            if (p != null)
            {
                int[] rules = p.GetRules();
                // A set rule is -1. RelativeLayout itself centers the oversized view along an axis
                // with a centering rule, so the shift applies only along an axis without one; any
                // other parent always gets the shift.
                if (rules[(int)LayoutRules.CenterInParent] != -1)
                {
                    if (rules[(int)LayoutRules.CenterHorizontal] != -1 && leftAdjustment != 0)
                    {
                        left += leftAdjustment;
                        right += leftAdjustment;
                    }

                    if (rules[(int)LayoutRules.CenterVertical] != -1 && topAdjustment != 0)
                    {
                        top += topAdjustment;
                        bottom += topAdjustment;
                    }
                }
            }
            else
            {
                left += leftAdjustment;
                right += leftAdjustment;
                top += topAdjustment;
                bottom += topAdjustment;
            }

            base.Layout(left, top, right, bottom);
        }
    }
}
