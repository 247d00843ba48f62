/*
 * A grid cell that shows one mask's thumbnail through a NetworkImageView child. The child is
 * looked up once inflation finishes, and each assignment to Mask stores the model and at once
 * passes its thumbnailUrl to that image view. Mask may therefore be set only on an inflated
 * instance.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelreBex.ValdaLio.Content;
using SelreBex.CachedHttpDownloaderXamarin;

namespace SelreBex.GarreRio
{
    public class MaskItemView : RelativeLayout
    {
        private MaskModel _Mask = null;
        private NetworkImageView _ThumbnailImageView = null;

        public MaskItemView(Context context)
            : base(context)
        {
            Initialize();
        }

        public MaskItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public MaskItemView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // Children exist only after inflation completes, which is why this lookup sits here
            // and not in Initialize, which runs from the constructors.
            _ThumbnailImageView = FindViewById<NetworkImageView>(Resource.Id.maskItemView_networkImageView);
        }

        public MaskModel Mask
        {
            get { return _Mask; }
            // The view refreshes on every assignment, even if the same model is assigned again. A
            // null value makes UpdateViewForMask throw when it reads thumbnailUrl.
            set
            {
                _Mask = value;
                UpdateViewForMask();
            }
        }

        void UpdateViewForMask()
        {
            _ThumbnailImageView.Url = _Mask.thumbnailUrl;
        }
    }
}
