/*
 * A fragment that hosts a pull-to-refresh ListView of GalleryItemView cells, built from the view
 * factory passed to its constructor. The nested adapter copies GalleryManager.RemoteGalleryItems
 * and notifies the list only when that copy differs. Scrolling to the bottom asks the manager for
 * more items, guarded by _LoadingMore. Pull-to-refresh fetches only on the fan gallery page. Pause
 * and resume are forwarded to the visible cells, recycled cells stop their video, and OnDestroy
 * unhooks the list events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics;
using Serilog;

using SelreBex.ValdaLio.Gallery;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;
using PullToRefresharp.Android.Views;

namespace SelreBex.GarreRio
{
	public class GalleryListViewFragment : Fragment
    {
		public static readonly string TAG = "GalleryListViewFragment";

		ListView											_GalleryListView;
		GalleryListItemAdapter								_GalleryItemAdapter;
		TextView											_EmptyGalleryLabel;
		Func<LayoutInflater, ViewGroup, Bundle, View>		_ViewFactory;
		View												_RootView;
		/// <summary>
		/// Compared in Refresh with the fan gallery theme's value to decide whether pull-to-refresh
		/// fetches anything.
		/// </summary>
		string												_GalleryType;



		/// <summary>
		/// True while a load-more request is in flight, so further scroll events cannot start a
		/// second one.
		/// </summary>
		bool												_LoadingMore;


		/// <summary>
		/// The parameterless constructor leaves _ViewFactory null; OnCreateView then returns no view and
		/// OnDestroy skips unhooking.
		/// </summary>
		public GalleryListViewFragment()
		{
		}
			
		public GalleryListViewFragment(Func<LayoutInflater, ViewGroup, Bundle, View> viewFactory, string galleryType)
		{
            _ViewFactory = viewFactory;
            _GalleryType = galleryType;
		}

		/// <summary>
		/// Unhooks every list event attached in OnCreateView and detaches the adapter before
		/// unbinding the drawables of the root view.
		/// </summary>
		public override void OnDestroy ()
		{
			base.OnDestroy ();

			if (_ViewFactory == null)
			{
				return;
			}

            (_GalleryListView as IPullToRefresharpView).RefreshActivated -= Refresh;
            _GalleryListView.Scroll -= OnScroll;
            _GalleryListView.Recycler -= OnRecycle;
			_GalleryListView.ScrollStateChanged -= OnScrollStateChanged;
            _GalleryListView.Adapter = null;

			ViewUtils.UnbindDrawables(_RootView);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			if (_ViewFactory == null)
			{
				return null;
			}

		    var view = _ViewFactory(inflater, container, savedInstanceState);
			_RootView = view;

			_EmptyGalleryLabel = view.FindViewById<TextView>(Resource.Id.fragment_gallery_list_view_empty_gallery);
            _GalleryListView = view.FindViewById<ListView>(Resource.Id.fragment_gallery_list_view);
            (_GalleryListView as IPullToRefresharpView).RefreshActivated += Refresh;

            // The list shows this label by itself whenever the adapter has no items.
            _GalleryListView.EmptyView = _EmptyGalleryLabel;

            // The adapter's constructor reloads at once, so Count already reflects the manager's
            // items here.
            _GalleryItemAdapter = new GalleryListItemAdapter (Activity);
            _GalleryListView.Adapter = _GalleryItemAdapter;

            _GalleryListView.Scroll += OnScroll;
            _GalleryListView.Recycler += OnRecycle;
			_GalleryListView.ScrollStateChanged += OnScrollStateChanged;

			// Restores the requested scroll position only when there are items; the default of 0
			// selects the first row.
			if (_GalleryItemAdapter.Count > 0 && ItemPosition >= 0)
			{
				_GalleryListView.SetSelection(ItemPosition);
			}
			_GalleryListView.SetPadding(0, 0, 0, 0);


            return view;
		}

		

		/// <summary>
		/// Cells leaving the screen stop and release their video before being reused for another
		/// item.
		/// </summary>
		void OnRecycle (object sender, Android.Widget.AbsListView.RecyclerEventArgs e)
		{
			(e.View as GalleryItemView).CellDisplayingEnded();
		}

		async void OnScroll (object sender, Android.Widget.AbsListView.ScrollEventArgs e)
		{
			// True when the last adapter item is on screen, for example FirstVisibleItem 8 +
			// VisibleItemCount 2 == TotalItemCount 10.
			if (!_LoadingMore
				&& (e.FirstVisibleItem + e.VisibleItemCount == e.TotalItemCount)
				&& e.TotalItemCount > 0)
			{
				// Child indexes are relative to the visible rows, so the last visible row is child
				// VisibleItemCount - 1.
				int lastItemPos = e.VisibleItemCount - 1;
				var lastItem = e.View.GetChildAt(lastItemPos);

				// Loads more only when the last row's bottom is within one rounded density unit of
				// the list's bottom. For example, with density 2.625 rounded to 3 and a height of
				// 1920, Bottom + PaddingBottom may be up to 1923.
				if ((lastItem.Bottom + e.View.PaddingBottom) <= (e.View.Height + Math.Round(Resources.DisplayMetrics.Density)))
				{
					_LoadingMore = true;
					int previousRow = e.TotalItemCount;
					// A non-full refresh tagged as coming from scrolling; the list is reloaded
					// only if it reports success.
					bool success = await ApplicationManager.Instance.GalleryViewManager.RefreshRemoteGallery(fullRefresh:false, refreshSource:GalleryViewManager.RefreshSource.Scroll);

					if (success)
					{
						this.Reload();
					}

					MiscUtils.RunOnUIThread(() =>
					{
						if (success)
						{
							if (previousRow >= 0)
							{

							}
						}
						else
						{

						}

						// The flag is cleared on the UI thread whether or not the request
						// succeeded, which allows the next load-more.
						_LoadingMore = false;
					});
				}
			}
		}

		void OnScrollStateChanged(object sender, Android.Widget.AbsListView.ScrollStateChangedEventArgs e)
		{
			// When scrolling settles, both the .NET and the Java garbage collectors are asked to
			// run.
			if (e.ScrollState == ScrollState.Idle)
			{
				System.GC.Collect();

				Java.Lang.JavaSystem.Gc();
			}
		}

		/// <summary>
		/// Does nothing before OnCreateView has created the adapter.
		/// </summary>
		public void Reload()
		{
			if(_GalleryItemAdapter == null)
			{
				return;
			}

			_GalleryItemAdapter.Reload ();

			System.GC.Collect();

			Java.Lang.JavaSystem.Gc();
		}

		public override void OnPause()
		{
			base.OnPause();

			if (_GalleryListView != null)
			{
				// Child index is the position minus FirstVisiblePosition, so only cells currently
				// attached to the list are paused.
				for (int i = _GalleryListView.FirstVisiblePosition; i <= _GalleryListView.LastVisiblePosition; i++)
				{
                    var view = _GalleryListView.GetChildAt(i - _GalleryListView.FirstVisiblePosition) as GalleryItemView;
					view.OnPause();
				}
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			if (_GalleryListView != null)
			{
				for (int i = _GalleryListView.FirstVisiblePosition; i <= _GalleryListView.LastVisiblePosition; i++)
				{
                    var view = _GalleryListView.GetChildAt(i - _GalleryListView.FirstVisiblePosition) as GalleryItemView;
					view.OnResume();
				}
			}
		}

		/// <summary>
		/// Gets or sets the int indicating which item in the gallery list should be scrolled to
		/// </summary>
		public int ItemPosition { get; set; }

		async void Refresh(object sender, EventArgs e)
		{
			Log.ForContext("TAG", TAG).Debug("Refresh data from server");

			// Pages other than the fan gallery fetch nothing, so nothing can fail there.
			bool success = true;

			// Only the fan gallery page does a full remote refresh and then reloads the adapter.
			if (_GalleryType == GalleryTypeExtensions.Value(GalleryViewManager.GalleryTheme.FanGallery))
			{
				success = await ApplicationManager.Instance.GalleryViewManager.RefreshRemoteGallery(fullRefresh: true, refreshSource:GalleryViewManager.RefreshSource.PullToRefresh);
				_GalleryItemAdapter.Reload();
			}
		
			MiscUtils.RunOnUIThread (()=>
				{
					(_GalleryListView as IPullToRefresharpView).OnRefreshCompleted();
					if (success)
					{
					}
					else
					{
						// The message is seen only while the list is empty, because this label is
						// the list's EmptyView.
						_EmptyGalleryLabel.Text = "You must be connected to the internet\n to view the public gallery";
					}
				});
		}

        protected class GalleryListItemAdapter : BaseAdapter<object>
		{
			/// <summary>
			/// A weak reference, so the adapter does not keep the activity alive; GetView returns
			/// null once the activity is gone.
			/// </summary>
			System.WeakReference<Activity>	_WeakContext;


			List<object>					_GalleryItems;


			public GalleryListItemAdapter(Activity context)
			{
				_WeakContext = new WeakReference<Activity>(context);
				_GalleryItems = new List<object>();
				Reload();
			}

			/// <summary>
			/// Returns true and notifies the list only when the fresh copy differs from the held
			/// list, compared item by item with default equality.
			/// </summary>
			public bool Reload()
			{
				List<object> remoteItems = new List<object>(ApplicationManager.Instance.GalleryManager.RemoteGalleryItems);
				// Changes are detected item by item, so items replaced at the same count are shown
				// too.
				if (!remoteItems.SequenceEqual(_GalleryItems))
				{
					_GalleryItems = remoteItems;
					NotifyDataSetChanged ();
					return true;
				}
				return false;
			}

			public override long GetItemId (int position)
			{
				// The id is the position, so ids do not stay with an item across reloads.
				return position;
			}

			public override object this [int position]
			{
				get 
				{
					return _GalleryItems[position];
				}
			}

			public override int Count
			{
				get
				{
					return _GalleryItems.Count;
				}
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				var recycledView = convertView as GalleryItemView;
				Activity context;
				if (!_WeakContext.TryGetTarget (out context))
				{
					return null;
				}
				if (recycledView == null)
				{
					recycledView = context.LayoutInflater.Inflate(Resource.Layout.view_gallery_item, null) as GalleryItemView;
					recycledView.AboutToPlayAction = (viewAboutToBePlayed) => 
					{
					};
				}
				Rect displayFrame = new Rect ();
				context.Window.DecorView.GetWindowVisibleDisplayFrame (displayFrame);
				// Each cell fills the window's visible width and 90% of its height; for example, a
				// 1080x1920 frame gives cells of 1080x1728.
				recycledView.LayoutParameters = new AbsListView.LayoutParams (displayFrame.Width (), (int)(displayFrame.Height () * 0.9f));

				// Populate the data into the template view using the data object
				recycledView.Item = _GalleryItems [position];
                // These are set right after Item, but UpdateView runs later through RunOnUIThread
                // and sets the location label itself, so the final visibility depends on when that
                // runs.
                recycledView.GalleryItemLocationTextView.Visibility = ViewStates.Visible;
                recycledView.ActionButton.Visibility = ViewStates.Visible;

				// Return the completed view to render on screen
				return recycledView;
			}
		}
	}
}
