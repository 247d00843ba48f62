/*
 * Shows every mask in a grid and forwards the user's choices to the masks view manager. If the
 * application is not initialized, the activity finishes without building its views. Otherwise it
 * binds the shared mask list to a MasksAdapter, routes grid taps and the close button to the
 * manager, and then registers with OnEnter. The manager closes the screen through
 * IMasksViewController.Dismiss, and OnDestroy unregisters with OnExit. The adapter recycles
 * MaskItemView cells and sizes them from the grid's column width.
 */
using System.Collections.Generic;

using SelreBex.ValdaLio.Content;
using SelreBex.DrabetixNCAAFShared;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

namespace SelreBex.GarreRio
{
    [Activity(Label = "MasksActivity", Theme = "@style/AppTheme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MasksActivity : LiveActivity, IMasksViewController
    {
        private GridView _GridView = null;

        public MasksActivity()
            : base()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // This exit returns before SetContentView, so in that case no views are wired and
            // OnEnter is not called.
            if (ApplicationManager.Instance.IsInitialized == false)
            {
                FinishInternalActivity();
                return;
            }

            SetContentView(Resource.Layout.MasksActivity);
            List<MaskModel> masks = ApplicationManager.Instance.MainViewManager.AllMasks;

            _GridView = FindViewById<GridView>(Resource.Id.masksActivity_gridView);
            _GridView.Adapter = new MasksAdapter(this, masks);
            // e.Position indexes the same list instance the adapter was given, so a tapped cell
            // maps to the model it displays.
            _GridView.ItemClick += (sender, e) =>
            {
                ApplicationManager.Instance.MasksViewManager.OnMaskSelected(masks[e.Position]);
            };

            FindViewById(Resource.Id.masksActivity_xButton).Click += (sender, e) =>
            {
                ApplicationManager.Instance.MasksViewManager.OnClose();
            };

            // Registration comes last so the manager only talks to a screen whose views and
            // handlers are already in place.
            ApplicationManager.Instance.MasksViewManager.OnEnter(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ApplicationManager.Instance.MasksViewManager.OnExit();
        }

        void IMasksViewController.Dismiss()
        {
            FinishInternalActivity();
        }

        protected class MasksAdapter : BaseAdapter<MaskModel>
        {
            /// <summary>
            /// The height divided by the width of the mask thumbnails
            /// </summary>
            private const float AspectRatio = 1.39f;

            /// <summary>
            /// The adapter keeps the activity to reach its LayoutInflater and the private
            /// _GridView, whose ColumnWidth sizes each cell.
            /// </summary>
            private readonly MasksActivity _Context = null;

            /// <summary>
            /// When null is passed in, this empty default stays in place, so Count is 0 rather than
            /// throwing.
            /// </summary>
            private readonly List<MaskModel> _Masks = new List<MaskModel>();

            public MasksAdapter(MasksActivity context, List<MaskModel> masks)
            {
                this._Context = context;
                if (masks != null)
                    this._Masks = masks;
            }

            /// <summary>
            /// The position serves as the id, so ids follow list order and are not tied to a
            /// particular mask.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            public override MaskModel this[int index]
            {
                get { return _Masks[index]; }
            }

            public override int Count
            {
                get { return _Masks.Count; }
            }

            /// <summary>
            /// A recycled MaskItemView is reused as is. Otherwise a new one is inflated and given
            /// an explicit size, for example a ColumnWidth of 200 gives a height of (int)(200 *
            /// 1.39) = 278. Either way the cell is rebound to the mask at this position.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                MaskItemView maskItemView = convertView as MaskItemView;
                if (maskItemView == null)
                {
                    // The inflate call uses a null root, so the explicit layout parameters set on
                    // the next line give the cell its size.
                    maskItemView = _Context.LayoutInflater.Inflate(Resource.Layout.MaskItemView, null) as MaskItemView;
                    maskItemView.LayoutParameters = new AbsListView.LayoutParams(_Context._GridView.ColumnWidth, (int)(_Context._GridView.ColumnWidth * AspectRatio));
                }

                maskItemView.Mask = _Masks[position];
                return maskItemView;
            }

        }

    }
}
