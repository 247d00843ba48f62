/*
 * A camera-based screen that shows a title, a secondary title and a list of teams, with regular
 * teams followed by other teams. OnCreate first checks that the application is initialized. It
 * then finds the views, fills the list, turns off fast scroll, the scrollbar, the overlay and the
 * alphabetical indexer, and registers with MostDieHardSchoolViewManager through OnEnter. From then
 * on the manager sets the text through SetTitle and SetSecondryTitle. OnDestroy dismisses the
 * shared AndHUD overlay and unregisters with OnExit.
 */
using System.Diagnostics;
using System.Collections.Generic;

using SelreBex.ValdaLio.Content;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.MiscUtilsXamarin;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using AndroidHUD;
using Android.Content.PM;

namespace SelreBex.GarreRio
{
    [Activity(Label = "MostDieHardSchoolActivity", Theme = "@style/AppTheme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MostDieHardSchoolActivity : CameraActivity, IMostDieHardSchoolViewController
    {
        static private readonly string TAG = "MostDieHardSchoolActivity";

        //-----------------------------------
        // MARK: Private 
        //-----------------------------------
        private TextView _MostDieHardTextView = null;
        private TextView _TeamsRankedBySharesTextView = null;
        private ListView _TeamsListView = null;

        public MostDieHardSchoolActivity()
            : base()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The early return skips layout and registration, so no views are wired and OnEnter is
            // not called.
            if (ApplicationManager.Instance.IsInitialized == false)
            {
                FinishInternalActivity();
                return;
            }

            SetContentView(Resource.Layout.MostDieHardSchoolActivity);

            _MostDieHardTextView = FindViewById<TextView>(Resource.Id.mostDieHardSchoolActivity_CarTextview);
            _TeamsRankedBySharesTextView = FindViewById<TextView>(Resource.Id.mostDieHardSchoolActivity_teamsRankedBySharesTextView);
            _TeamsListView = FindViewById<ListView>(Resource.Id.mostDieHardSchoolActivity_teamsListView);
            RelativeLayout teamsListViewBackground = FindViewById<RelativeLayout>(Resource.Id.mostDieHardSchoolActivity_teamsListViewBack);
            TeamsAlphabeticalIndexer teamsAlphabeticalIndexer = FindViewById<TeamsAlphabeticalIndexer>(Resource.Id.mostDieHardSchoolActivity_teamsAlphabeticalIndexer);
            View teamsListViewOverlay = FindViewById<View>(Resource.Id.mostDieHardSchoolActivity_teamsListViewOverlay);

            // Copying into a new list means AddRange leaves the ContentManager's Teams collection
            // unchanged. The resulting order is Teams first, then OtherTeams.
            List<TeamModel> teams = new List<TeamModel>(ApplicationManager.Instance.ContentManager.Teams);
            teams.AddRange(ApplicationManager.Instance.ContentManager.OtherTeams);
            _TeamsListView.Adapter = new TeamsListViewAdapter(this, teams, false);
            // With fast scroll, the scrollbar and the alphabetical indexer all off, the list is
            // moved only by plain scrolling, and only the background stays visible behind it.
            _TeamsListView.FastScrollEnabled = false;
            _TeamsListView.VerticalScrollBarEnabled = false; 
            teamsListViewOverlay.Visibility = ViewStates.Gone;
            teamsListViewBackground.Visibility = ViewStates.Visible;
            teamsAlphabeticalIndexer.Visibility = ViewStates.Gone;


            // OnEnter runs after every view lookup, so SetTitle and SetSecondryTitle calls from
            // the manager find their text views already assigned.
            ApplicationManager.Instance.MostDieHardSchoolViewManager.OnEnter(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // AndHUD.Shared is a single shared overlay, so dismissing it here stops a progress
            // indicator from this screen outliving the activity.
            AndHUD.Shared.Dismiss();

            ApplicationManager.Instance.MostDieHardSchoolViewManager.OnExit();
        }

        /// <summary>
        /// This writes to the screen's own text view, not the window title that the Activity's
        /// SetTitle overloads change.
        /// </summary>
        public void SetTitle(string title)
        {
            _MostDieHardTextView.Text = title;
        }

        /// <summary>
        /// Fills the text view found through the teamsRankedByShares id.
        /// </summary>
        public void SetSecondryTitle(string secondryTitle)
        {
            _TeamsRankedBySharesTextView.Text = secondryTitle;
        }
    }
}
