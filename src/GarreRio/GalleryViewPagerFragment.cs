/*
 * Shows one gallery inside a pager as either a grid or a list. The grid is used when GalleryName
 * equals the fan gallery theme value; it has a team filter that swaps the grid for a team list.
 * Any other gallery uses a pull-to-refresh list. Both views take their items from
 * ApplicationManager.Instance.GalleryManager. The list adapter reads the local or remote list on
 * every call, while the grid adapter keeps a copy that is rebuilt by Reload. Scrolling to the end
 * of a remote gallery loads more items, and pulling refreshes it. Both report back on the UI
 * thread, and a finger-up position is recorded for the grid's item click.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using SelreBex.FacePaintSDKXamarin;
using SelreBex.ValdaLio.Gallery;
using SelreBex.ValdaLio.Content;

using PullToRefresharp.Android.Views;
using PullToRefresharp.Android.Views.RefreshView;
using PullToRefresharp.Android.Base;

namespace SelreBex.GarreRio
{
    /// <summary>
    /// Acts as the grid's touch listener so that OnTouch can record where a finger lifted, which
    /// OnItemClick then reports.
    /// </summary>
    public class GalleryViewPagerFragment : Fragment, View.IOnTouchListener
    {
        #region Class Members

        /// <summary>
        /// Becomes the EmptyView of whichever view is built, grid or list. Its text is cleared at
        /// creation for remote galleries and is only set later by Reload.
        /// </summary>
        private TextView _EmptyGalleryLabel;

        private LinearLayout FanGalleryView;
        private CustomFontButtonView TeamFilterButton;

        private GridView _GalleryGridView;
        private GalleryGridItemAdapter _GalleryGridItemAdapter;
        /// <summary>
        /// Written by OnTouch on every finger-up and read by OnItemClick. PointToPosition gives -1
        /// when the finger lifted outside any cell.
        /// </summary>
        private int _GridViewItemPosition = 0;

        /// <summary>
        /// Holds the list in list mode; it is only made visible by InitListView.
        /// </summary>
        private ViewWrapper _GalleryListViewViewRefreshWrapper;
        private ListView _GalleryListView;
        private GalleryListItemAdapter _GalleryListItemAdapter;

        private RelativeLayout TeamsListLayout;
        private ListView TeamsListView { get; set; }
        private TeamsAlphabeticalIndexer Indexer { get; set; }

        /// <summary>
        /// Only the three-argument constructor sets this. With the parameterless constructor it
        /// stays null, so OnCreateView returns no view and Reload does nothing.
        /// </summary>
        private Func<LayoutInflater, ViewGroup, Bundle, View> _ViewFactory;
        private View _FragmentView;

        private bool _IsLocal = false;
        /// <summary>
        /// Set while a load-more request is awaiting, so further Scroll events cannot start
        /// overlapping requests.
        /// </summary>
        private bool _LoadingMore = false;
        /// <summary>
        /// True while the team list replaces the grid. Reload skips rebuilding the grid adapter
        /// during that time.
        /// </summary>
        private bool _IsShowingTeamsListView = false;

        /// <summary>
        /// OnScroll ignores events while this is Idle, so Scroll events raised without the user
        /// scrolling never trigger loading more.
        /// </summary>
        private ScrollState _CurrentScrollState = ScrollState.Idle;

        /// <summary>
        /// Index into Teams of the last team picked, used to reopen the team list at that row.
        /// </summary>
        private int _TeamSelectedFromFilterPosition = 0;
        private List<TeamModel> Teams;

        private static readonly string TAG = "GalleryViewPagerFragment";

        #endregion

        #region Delegates

        /// <summary>
        /// Keeps no copy of the items. The indexer, Count and GetView read the manager's local or
        /// remote list at call time, so NotifyDataSetChanged alone makes changes to that list
        /// appear.
        /// </summary>
        protected class GalleryListItemAdapter : BaseAdapter<object>
        {
            private readonly Activity _Context;
            private readonly bool _IsLocal;

            public GalleryListItemAdapter(Activity context, bool isLocal)
            {
                _Context = context;
                _IsLocal = isLocal;
            }

            #region implemented abstract members of BaseAdapter

            public override long GetItemId(int position)
            {
                return position;
            }

            public override object this[int index]
            {
                get
                {
                    return _IsLocal ? 
                        ApplicationManager.Instance.GalleryManager.LocalGalleryItems[index] :
                        ApplicationManager.Instance.GalleryManager.RemoteGalleryItems[index];
                }
            }

            public override int Count
            {
                get
                {
                    return _IsLocal ? 
                        ApplicationManager.Instance.GalleryManager.LocalGalleryItems.Count : 
                        ApplicationManager.Instance.GalleryManager.RemoteGalleryItems.Count;
                }
            }

            /// <summary>
            /// Reuses convertView when it is a GalleryItemView; otherwise inflates a new one sized
            /// to the parent's full width and 90% of its height, e.g. a 1080x1920 parent gives
            /// 1080x1728. For remote items the action button is hidden.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                GalleryItemView galleryItemView = convertView as GalleryItemView;
                if (galleryItemView == null)
                { 
                    galleryItemView = _Context.LayoutInflater.Inflate(Resource.Layout.GalleryItemView, null) as GalleryItemView;
                    galleryItemView.AboutToPlayAction = (viewAboutToBePlayed) => {
                    };
                    galleryItemView.LayoutParameters = new AbsListView.LayoutParams(parent.Width, (int)(parent.Height*.9f));
                }

                if (_IsLocal)
                {
                    galleryItemView.Item = ApplicationManager.Instance.GalleryManager.LocalGalleryItems[position];
                }
                else
                {
                    galleryItemView.Item = ApplicationManager.Instance.GalleryManager.RemoteGalleryItems[position];
                    galleryItemView.ActionButton.Visibility = ViewStates.Gone;
                }
                return galleryItemView;
            }
            #endregion
        }
        /// <summary>
        /// Holds the activity weakly and serves a private snapshot list that only Reload rebuilds,
        /// so changes in the manager appear only after Reload followed by NotifyDataSetChanged.
        /// </summary>
        protected class GalleryGridItemAdapter : BaseAdapter<object>
        {
            private WeakReference<Activity> _WeakContext = null;
            private List<RemoteGalleryItem> _GalleryItems = null;

            public GalleryGridItemAdapter(Activity context)
            {
                _WeakContext = new WeakReference<Activity>(context);
                Reload();
            }

            /// <summary>
            /// Puts the school thumbnail first when the manager returns one, then a copy of the
            /// remote items. With a thumbnail present, grid position n holds remote item n-1.
            /// </summary>
            public void Reload()
            {
                _GalleryItems = new List<RemoteGalleryItem>();
                AddSchoolThumbnail();
                _GalleryItems.AddRange(new List<RemoteGalleryItem>(ApplicationManager.Instance.GalleryManager.RemoteGalleryItems));
            }

            private void AddSchoolThumbnail()
            {
                var thumbnail = ApplicationManager.Instance.GalleryViewManager.GetSchoolThumbnail();
                if (thumbnail != null)
                {
                    _GalleryItems.Add(thumbnail);
                }
            }

            #region implemented abstract members of BaseAdapter

            public override long GetItemId(int position)
            {
                return position;
            }

            public override object this[int index]
            {
                get
                {
                    return _GalleryItems[index];
                }
            }

            public override int Count
            {
                get
                {
                    return _GalleryItems.Count;
                }
            }

            /// <summary>
            /// Returns null once the activity has been collected. Every cell, recycled or new, is
            /// sized from the visible window width: width is that width divided by the column
            /// count, and height is 1.3 times that. For example, a width of 1080 with 2 columns
            /// gives 540 by (int)(1080*1.3/2) = 702.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                GalleryGridItemView galleryGridItemView = convertView as GalleryGridItemView;

                Activity context = null;
                if (!_WeakContext.TryGetTarget(out context))
                {
                    return null;
                }

                if (galleryGridItemView == null)
                {
                    galleryGridItemView = context.LayoutInflater.Inflate(Resource.Layout.GalleryGridItemView, null) as GalleryGridItemView;
                }

                Android.Graphics.Rect displayFrame = new Android.Graphics.Rect();
                context.Window.DecorView.GetWindowVisibleDisplayFrame(displayFrame);
                galleryGridItemView.LayoutParameters = new AbsListView.LayoutParams(
                    displayFrame.Width()/GetGridViewNumOfColumns(context),
                    (int) (displayFrame.Width() * 1.3f / GetGridViewNumOfColumns(context))
                );
                galleryGridItemView.Item = _GalleryItems[position];
                return galleryGridItemView;
            }
            #endregion
        }
        #endregion

        #region Constructors

        public GalleryViewPagerFragment()
        {
        }

        public GalleryViewPagerFragment(Func<LayoutInflater, ViewGroup, Bundle, View> viewFactory, bool isLocal, string galleryName)
        {
            _ViewFactory = viewFactory;
            _IsLocal = isLocal;
            GalleryName = galleryName;
        }

        /// <summary>
        /// Masks the screen-size bits of the configuration: large or xlarge screens get 3 columns
        /// and smaller ones get 2.
        /// </summary>
        public static int GetGridViewNumOfColumns(Activity context)
        {
            return ((int) context.Resources.Configuration.ScreenLayout & (int) Android.Content.Res.ScreenLayout.SizeMask)
                >= (int)Android.Content.Res.ScreenLayout.SizeLarge ? 3 : 2;
        }

        #endregion

        #region Fragment Overrides

        /// <summary>
        /// Builds the view through the injected factory. The empty label is looked up before either
        /// Init method runs because both assign it as their EmptyView. The fan gallery reveals its
        /// container and wires the filter button, then the grid; every other gallery gets the list.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            if (_ViewFactory == null || GalleryName == null)
            {
                return null;
            }

            _FragmentView = _ViewFactory(inflater, container, savedInstanceState);
            _EmptyGalleryLabel = (TextView) _FragmentView.FindViewById(Resource.Id.EmptyGalleryLabel);

            if (!_IsLocal)
            {
                // Remote galleries show no empty message until Reload sets the connection text.
                _EmptyGalleryLabel.Text = string.Empty;
            }

            if (GalleryName == GalleryTypeExtensions.Value(GalleryViewManager.GalleryTheme.FanGallery))
            {
                FanGalleryView = _FragmentView.FindViewById<LinearLayout>(Resource.Id.FanGalleryView);
                FanGalleryView.Visibility = ViewStates.Visible;
                TeamsListLayout = _FragmentView.FindViewById<RelativeLayout>(Resource.Id.TeamsListLayout);
                InitTeamsFilterView();
                InitGridView();
            }
            else
            {
                InitListView();
            }
            return _FragmentView;
        }

        /// <summary>
        /// Must run only after OnCreateView, since it uses the label and adapters that OnCreateView
        /// creates. It first sets the empty-state text: an empty-gallery message for local
        /// galleries and a connection message for remote ones. It then refreshes the adapter in
        /// use. The grid copy is not rebuilt while the team list is showing, so it stays stale
        /// until a later Reload.
        /// </summary>
        public void Reload()
        {
            if (_ViewFactory == null || GalleryName == null)
            {
                return;
            }
            if (_IsLocal)
            {
                _EmptyGalleryLabel.Text = MiscUtils.Localized("Your gallery is empty", "gallery_is_empty");
            }
            else
            {
                _EmptyGalleryLabel.Text = MiscUtils.Localized("You must be connected to the internet\nto view the Fan Gallery or Hall of Fame", "connect_to_view_hall_of_fame");
            }

            if (GalleryName == GalleryViewManager.GalleryTheme.FanGallery.Value())
            {
                if (!_IsShowingTeamsListView)
                {
                    _GalleryGridItemAdapter.Reload();
                    _GalleryGridItemAdapter.NotifyDataSetChanged();
                }
            }
            else
            {
                _GalleryListItemAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Pauses each visible list child. Children are indexed from FirstVisiblePosition, so
        /// positions 5 to 8 map to children 0 to 3. Grid cells are not touched here.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (_GalleryListView != null)
            {
                for (int i = _GalleryListView.FirstVisiblePosition; i <= _GalleryListView.LastVisiblePosition; i++)
                {
                    (_GalleryListView.GetChildAt(i - _GalleryListView.FirstVisiblePosition) as GalleryItemView).OnPause();
                }
            }
        }

        /// <summary>
        /// Mirrors OnPause, resuming the same visible list children.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (_GalleryListView != null)
            {
                for (int i = _GalleryListView.FirstVisiblePosition; i <= _GalleryListView.LastVisiblePosition; i++)
                {
                    (_GalleryListView.GetChildAt(i - _GalleryListView.FirstVisiblePosition) as GalleryItemView).OnResume();
                }
            }
        }

        /// <summary>
        /// Unbinds drawables under the whole activity's content root, not just this fragment's
        /// view.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewUtils.UnbindDrawables(Activity.Window.DecorView.FindViewById(Android.Resource.Id.Content));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tells the gallery view manager the fan gallery theme is active, then configures the
        /// grid. The grid adapter copies the remote items present at this moment.
        /// </summary>
        private void InitGridView()
        {
            ApplicationManager.Instance.GalleryViewManager.OnGalleryThemeChanged(GalleryViewManager.GalleryTheme.FanGallery.Value());

            _GalleryGridView = (GridView)_FragmentView.FindViewById(Resource.Id.GalleryGridView);
            _GalleryGridView.Visibility = ViewStates.Visible;
            (_GalleryGridView as IPullToRefresharpView).RefreshActivated += Refresh;
            _GalleryGridView.EmptyView = _EmptyGalleryLabel;
            _GalleryGridView.NumColumns = GetGridViewNumOfColumns(Activity);
            _GalleryGridView.SetOnTouchListener(this);
            _GalleryGridView.ItemClick += OnItemClick;
            _GalleryGridItemAdapter = new GalleryGridItemAdapter(Activity);
            _GalleryGridView.Adapter = _GalleryGridItemAdapter;
            _GalleryGridView.Scroll += OnScroll;
            _GalleryGridView.ScrollStateChanged += OnScrollStateChanged;
        }

        /// <summary>
        /// Resources.GetDimension returns pixels, and dividing by density turns them into the scale
        /// that TextSize expects; e.g. 24 px at density 2 gives 12. Each click toggles between the
        /// grid and the team list, rebuilding the list each time it opens.
        /// </summary>
        private void InitTeamsFilterView()
        {
            TeamFilterButton = _FragmentView.FindViewById<CustomFontButtonView>(Resource.Id.TeamFilterButton);
            TeamFilterButton.Text = MiscUtils.Localized("FILTER BY TEAM", "filter_by_team") + " ▼";
            TeamFilterButton.TextSize = Resources.GetDimension(Resource.Dimension.textSize_medium) / Resources.DisplayMetrics.Density;
            TeamFilterButton.SetSingleLine(true);
            TeamFilterButton.Click += (sender, e) => {
                if (!_IsShowingTeamsListView)
                {
                    UpdateViewForTeamFilterView(true);
                    InitFilterByTeamListView();
                }
                else
                {
                    UpdateViewForTeamFilterView(false);
                }
            };
        }

        /// <summary>
        /// Rebuilds Teams from ContentManager.Teams followed by OtherTeams, with a new adapter over
        /// that same list, so click positions index Teams directly. The remove-then-add keeps
        /// exactly one ItemClick subscription even though this runs on every opening.
        /// </summary>
        private void InitFilterByTeamListView()
        {
            TeamsListView = _FragmentView.FindViewById<ListView>(Resource.Id.TeamsListView);
            Indexer = _FragmentView.FindViewById<TeamsAlphabeticalIndexer>(Resource.Id.TeamsAlphabeticalIndexer);

            Teams = new List<TeamModel>(ApplicationManager.Instance.ContentManager.Teams);
            Teams.AddRange(ApplicationManager.Instance.ContentManager.OtherTeams);

            TeamsListView.Adapter = new TeamsListViewAdapter(Activity, Teams, allowSelection: true);
            TeamsListView.SetSelection(_TeamSelectedFromFilterPosition);
            TeamsListView.ItemClick -= TeamFilterItemClick;
            TeamsListView.ItemClick += TeamFilterItemClick;
            Indexer.SetListView(TeamsListView);
        }

        /// <summary>
        /// Hides the team list, remembers the row and puts the chosen school in upper case on the
        /// button before applying the filter.
        /// </summary>
        private void TeamFilterItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            UpdateViewForTeamFilterView(false);
            _TeamSelectedFromFilterPosition = e.Position;
            TeamModel selectedTeam = Teams[e.Position];
            TeamFilterButton.Text = selectedTeam.school.ToUpper() + " ▼";
            TeamSelected(selectedTeam);
        }

        /// <summary>
        /// CurrentTeam is set before OnFilterTeam is called, then the grid scrolls back to its
        /// first cell.
        /// </summary>
        private void TeamSelected(TeamModel team)
        {
            ApplicationManager.Instance.GalleryViewManager.CurrentTeam = team;
            ApplicationManager.Instance.GalleryViewManager.OnFilterTeam(GalleryName);
            _GalleryGridView.SetSelection(0);
        }

        /// <summary>
        /// Wires the list for list-mode galleries. Its adapter reads the manager lists live, unlike
        /// the grid's copy.
        /// </summary>
        private void InitListView()
        {
            _GalleryListViewViewRefreshWrapper = _FragmentView.FindViewById<ViewWrapper>(Resource.Id.GalleryWrapper);
            _GalleryListView = (ListView)(_FragmentView.FindViewById(Resource.Id.GalleryListView));

            _GalleryListViewViewRefreshWrapper.Visibility = ViewStates.Visible;
            _GalleryListView.Visibility = ViewStates.Visible;

            (_GalleryListView as IPullToRefresharpView).RefreshActivated += Refresh;
            _GalleryListView.EmptyView = _EmptyGalleryLabel;
            _GalleryListItemAdapter = new GalleryListItemAdapter(Activity, _IsLocal);
            _GalleryListView.Adapter = _GalleryListItemAdapter;
            _GalleryListView.ScrollStateChanged += OnScrollStateChanged;
            _GalleryListView.Scroll += OnScroll;
        }

        /// <summary>
        /// When showing, FanGalleryView's height becomes WrapContent, the button dims to half
        /// alpha, and the team list replaces the grid. Hiding reverses all of this. It assumes the
        /// container's layout params are RelativeLayout.LayoutParams.
        /// </summary>
        private void UpdateViewForTeamFilterView(bool isShowing)
        {
            RelativeLayout.LayoutParams layoutParams = FanGalleryView.LayoutParameters as RelativeLayout.LayoutParams;
            layoutParams.Height = isShowing ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.MatchParent;
            FanGalleryView.LayoutParameters = layoutParams;

            TeamFilterButton.Alpha = isShowing ? .5f : 1f;
            TeamsListLayout.Visibility = isShowing ? ViewStates.Visible : ViewStates.Gone;
            _GalleryGridView.Visibility = isShowing ? ViewStates.Gone : ViewStates.Visible;
            _IsShowingTeamsListView = isShowing;
        }

        /// <summary>
        /// Loads more only for remote galleries while the user is scrolling and no load is running.
        /// The last item must be visible and its bottom edge, plus the bottom padding, must reach
        /// within one rounded density unit of the view's height. For example, at density 3 and
        /// height 1800, the bottom plus padding must be at most 1803. On success it scrolls
        /// smoothly towards the old item count; on failure it shows an end-of-gallery toast. Either
        /// way _LoadingMore is cleared on the UI thread.
        /// </summary>
        private async void OnScroll(object sender, AbsListView.ScrollEventArgs e)
        {
            if (_IsLocal)
            {
                return;
            }

            if (_CurrentScrollState == ScrollState.Idle)
            {
                return;
            }

            if (_LoadingMore == false &&
                e.FirstVisibleItem + e.VisibleItemCount == e.TotalItemCount &&
                e.TotalItemCount > 0 &&
                (e.View.GetChildAt(e.VisibleItemCount - 1).Bottom + e.View.PaddingBottom <= (e.View.Height + Math.Round(Resources.DisplayMetrics.Density))))
            {
                _LoadingMore = true;

                bool success = await ApplicationManager.Instance.GalleryViewManager.RefreshRemoteGallery(false, GalleryViewManager.RefreshSource.Scroll);

                // Uses the count from before the load, so with 20 items the scroll target is index
                // 20, the first appended item.
                int previousRow = e.TotalItemCount;

                MiscUtils.RunOnUIThread(delegate
                { 
                    if (success)
                    {
                        if (previousRow >= 0)
                        {
                            if (GalleryName == GalleryViewManager.GalleryTheme.FanGallery.Value())
                            {
                                _GalleryGridView.SmoothScrollToPosition(previousRow);
                            }
                            else
                            {
                                _GalleryListView.SmoothScrollToPosition(previousRow);
                            }
                            previousRow = -1;
                        }
                    }
                    else
                    {
                        MiscUtils.AlertToastWithText(Activity, MiscUtils.Localized("You're at the end of the gallery for now!", "no_more_gallery_photos"));
                    }

                    _LoadingMore = false;
                });
            }
        }

        /// <summary>
        /// Records each new scroll state for OnScroll. Reaching Idle also forces both a managed and
        /// a Java collection.
        /// </summary>
        private void OnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            if (e.ScrollState == ScrollState.Idle)
            {
                // note: depending on the device, this seems to help reduce the arbitrary errors (gallery views not appearing)
                System.GC.Collect();
                Java.Lang.JavaSystem.Gc();
            }
            _CurrentScrollState = e.ScrollState;
        }

        // Pull to refresh delegate
        private async void Refresh(object sender, EventArgs e)
        {
            // Pull-to-refresh handler. A local gallery only ends the indicator; others await a
            // refresh and then end the indicator on the grid or the list. A failed refresh shows
            // the end-of-gallery toast.
            Serilog.Log.ForContext("TAG", TAG).Debug("Refresh data from server");

            // The local gallery is never the fan gallery, so it is always in list mode and the
            // list's indicator is the one to end.
            if (GalleryName == GalleryViewManager.GalleryTheme.LocalGallery.Value())
            {
                // Do not refresh local photos
                (_GalleryListView as IPullToRefresharpView).OnRefreshCompleted();
               return;
            }
                
            // Passes true here where OnScroll passes false, and tags the call as a
            // pull-to-refresh.
            bool success = await ApplicationManager.Instance.GalleryViewManager.RefreshRemoteGallery(true, GalleryViewManager.RefreshSource.PullToRefresh);

            MiscUtils.RunOnUIThread(delegate
            { 
                if (GalleryName == GalleryViewManager.GalleryTheme.FanGallery.Value())
                {
                    (_GalleryGridView as IPullToRefresharpView).OnRefreshCompleted();
                }
                else
                {
                    (_GalleryListView as IPullToRefresharpView).OnRefreshCompleted();
                }

                if (!success)
                {
                    MiscUtils.AlertToastWithText(Activity, MiscUtils.Localized("You're at the end of the gallery for now!", "no_more_gallery_photos"));
                }
            });
        }

        /// <summary>
        /// Ignores the click arguments and reports the position OnTouch recorded from the
        /// finger-up. The touch listener sees that finger-up before the grid handles the click.
        /// </summary>
        private void OnItemClick(object sender, EventArgs e)
        {
            ApplicationManager.Instance.GalleryViewManager.OnGridItemSelected(_GridViewItemPosition);
        }
        #endregion

        #region Events
        /// <summary>
        /// Returns false so the grid still handles scrolling, clicks and pull-to-refresh itself;
        /// only finger-up events are recorded.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Up)
            {
                _GridViewItemPosition = _GalleryGridView.PointToPosition((int)e.GetX(), (int)e.GetY());
            }
            return false;
        }


        #endregion


        /// <summary>
        /// Set only by the constructor. It selects grid or list mode and the refresh targets, and
        /// while null the fragment builds nothing.
        /// </summary>
        public string GalleryName { get; private set; }
    }
}
