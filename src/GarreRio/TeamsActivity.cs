/*
 * The team picker screen. OnCreate joins the main and "other" teams into one list and feeds it to
 * a sectioned ListView with a side letter indexer. Selections, back taps and the lifecycle go to
 * TeamsViewManager. The manager then drives the screen through the ITeamsViewController methods:
 * title, progress HUD, failure alert and Dismiss. ShouldShowCalibration remembers whether the exit
 * came from a team choice or from going back. Dismiss reports this as the activity result.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;

using Akavache;
using Serilog;
using AndroidHUD;

using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.ValdaLio.Content;


namespace SelreBex.GarreRio
{
    [Activity(Label = "TeamsActivity", Theme = "@style/AppTheme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TeamsActivity : CameraActivity, ITeamsViewController
    {
        private ListView TeamsListView { get; set; }
        private TeamsAlphabeticalIndexer Indexer { get; set; }
        /// <summary>
        /// True after a team tap and false after a back tap; Dismiss turns it into Result.Ok or
        /// Result.Canceled.
        /// </summary>
        private bool ShouldShowCalibration;
        private RelativeLayout TeamsListLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // If the shared application manager is not ready, the activity closes without building
            // its views.
            if (!ApplicationManager.Instance.IsInitialized)
            {
                FinishInternalActivity();
                return;
            }

            SetContentView(Resource.Layout.ActivityTeams);

            var headerBackLayout = FindViewById(Resource.Id.ACTIVITY_TEAMS_HEADER_BACK_LAYOUT);
            headerBackLayout.Click += delegate
            {
                ApplicationManager.Instance.TeamsViewManager.OnBackButtonTapped();
            };

            var teamsList = new List<TeamModel>(ApplicationManager.Instance.ContentManager.Teams);
            // Main teams come before other teams. The adapter's sections count rows in that order,
            // with the "other" section last.
            teamsList.AddRange(ApplicationManager.Instance.ContentManager.OtherTeams);

            TeamsListLayout = FindViewById<RelativeLayout>(Resource.Id.ACTIVITY_TEAMS_LIST_LAYOUT);
            TeamsListView = FindViewById<ListView>(Resource.Id.ACTIVITY_TEAMS_LIST);
            Indexer = FindViewById<TeamsAlphabeticalIndexer>(Resource.Id.ACTIVITY_TEAMS_INDEXER);

            TeamsListLayout.Visibility = ViewStates.Visible;
            TeamsListView.Adapter = new TeamsListViewAdapter(this, teamsList, true);
            TeamsListView.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e)
            {
                ShouldShowCalibration = true;
                // Looks up the team by position in the same list the adapter shows.
                ApplicationManager.Instance.TeamsViewManager.OnTeamSelected(teamsList[e.Position]);
            };
                
            // Must follow the adapter assignment, because the indexer casts the current adapter to
            // ISectionIndexer.
            Indexer.SetListView(TeamsListView);
            ApplicationManager.Instance.TeamsViewManager.OnEnter(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AndHUD.Shared.Dismiss();
            ApplicationManager.Instance.TeamsViewManager.OnExit();
        }

        public override void OnBackPressed()
        {
            // With a team already chosen, back goes through the manager. Without one, the task
            // moves to the background instead of closing, so the app is not left with no team.
            if (ApplicationManager.Instance.ContentManager.CurrentTeam != null)
            {
                ShouldShowCalibration = false;
                ApplicationManager.Instance.TeamsViewManager.OnBackButtonTapped();
            }
            else
            {
                this.MoveTaskToBack(true);
            }
        }

        #region ITeamsViewController

        void ITeamsViewController.ShowDownloadProgressView(string message)
        {
            // Keeps the screen awake while the HUD is up; HideDownloadProgressView releases it.
            KeepScreenOn();
            AndHUD.Shared.Show(this, message, -1, MaskType.Black);
        }

        void ITeamsViewController.SetTitle(string title)
        {
            FindViewById<TextView>(Resource.Id.ACTIVITY_TEAMS_TITLE).Text = title;
        }

        void ITeamsViewController.HideDownloadProgressView()
        {
            ReleaseScreenOn();
            AndHUD.Shared.Dismiss(this);
        }

        void ITeamsViewController.ShowDownloadFailedMessage(string title, string message)
        {
            new AlertDialog.Builder(this).SetCancelable(false).SetTitle(title).SetMessage(message)
                .SetNeutralButton(MiscUtils.Localized("OK", "ok"), (IDialogInterfaceOnClickListener)null).Show();
        }

        void ITeamsViewController.UpdateTeamName(string message)
        {
            AndHUD.Shared.Show(this, message, -1, MaskType.Black);
        }

        void ITeamsViewController.UpdateDownloadProgress(int progress)
        {
            // Shows the percentage both as text and as the HUD progress value, e.g. 42 shows
            // "42%".
            AndHUD.Shared.Show(this, string.Format("{0}%", progress), progress, MaskType.Black);
        }

        void ITeamsViewController.Dismiss()
        {
            SetResult(ShouldShowCalibration ? Result.Ok : Result.Canceled);
            FinishInternalActivity();
        }

        #endregion
    }
}
