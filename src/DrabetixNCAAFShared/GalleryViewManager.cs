/*
 * Drives the gallery screen by keeping the selected gallery theme id and an optional team filter,
 * fetching remote posts for them through the application's gallery manager, and telling the
 * attached view controller to show loading, reload, prompts and overlays. OnCreate builds the
 * display-name-to-id theme map and clears state. Theme changes and team filters then lead into
 * RefreshRemoteGallery, which reads the stored theme id. Item actions either go through the
 * inherited verify calls or, for try-on, may first download a team's content by attaching one-shot
 * handlers to the content manager's download events. GetMediaUrl picks a playable address per item
 * from runtime environment, chosen resolution, connectivity and cache state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

using Flurry.Analytics.Portable;

using Serilog;

using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.ValdaLio.Content;
using SelreBex.ValdaLio.Gallery;
using SelreBex.MiscUtilsXamarin;
using static SelreBex.DrabetixNCAAFShared.DrabetixNCAAFSharedConstants;

namespace SelreBex.DrabetixNCAAFShared
{
    /// <summary>
    /// Builds on GalleryWebServiceBaseViewManager, whose _ApplicationManager, base ViewController
    /// and ShowSharePublicPrompt this class uses; it adds theme and team state and item action
    /// handling.
    /// </summary>
    public class GalleryViewManager : GalleryWebServiceBaseViewManager
    {
        /// <summary>
        /// The Value() of these members serves both as a key of GalleryThemes and as the name
        /// compared in OnGalleryThemeChanged.
        /// </summary>
        public enum GalleryTheme
        {
            LocalGallery,
            FanGallery,
            HallOfFame
        }

        /// <summary>
        /// Only reported to analytics by RefreshRemoteGallery; Internal suppresses that event
        /// entirely.
        /// </summary>
        public enum RefreshSource
        {
            Internal,
            ThemeChanged,
            Scroll,
            PullToRefresh,
            SortOrderChanged
        }

        /// <summary>
        /// Low and Standard force a resolution only in the kiosk runtime; BandWidth lets
        /// connectivity decide, which is also what every other runtime does.
        /// </summary>
        public enum VideoPlaybackResolutonType
        {
            Low,
            Standard,
            BandWidth
        }


        /// <summary>
        /// Sent as its enum name string by OnStop.
        /// </summary>
        public enum StopPlayingReason
        {
            UserStopped,
            FinishedPlaying,
            PlaybackFailed,
            OtherVideoPlaying,
            ScrolledOutOfView,
            AppPauseResume
        }

        private static readonly string TAG = "GalleryViewManager";

        /// <summary>
        /// IsLocalGalleryTheme compares against this id to tell the local gallery from the remote
        /// ones.
        /// </summary>
        private const string MyGalleryId = "MyGallery";
        private const string HallOfFameDHFGalleryId = "heisman";
        private const string HallOfFameMNTGalleryId = "mnft";
        /// <summary>
        /// The only theme for which RefreshRemoteGallery sends a team id along with the request.
        /// </summary>
        private const string FanGalleryId = "FanGallery";

        /// <summary>
        /// Team filter for the fan gallery; cleared by OnCreate and OnBackButtonTapped. It must be
        /// non-null before OnFilterTeam, and when set it shifts grid indexes in OnGridItemSelected.
        /// </summary>
        public TeamModel CurrentTeam = null;
        /// <summary>
        /// Null until a theme is chosen; RefreshRemoteGallery passes whatever it holds, null
        /// included, to the gallery manager.
        /// </summary>
        private string _CurrentThemeId = null;

        /// <summary>
        /// Maps a display name to a gallery id. OnGalleryThemeChanged and IsLocalGalleryTheme index
        /// it directly, so a name missing from the map throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> GalleryThemes { get; set; }
        public VideoPlaybackResolutonType VideoPlayBackResolution { get; set; }

        public GalleryViewManager (ApplicationManager applicationManager) : base(applicationManager)
        {
            // BandWidth by default, so GetMediaUrl chooses resolution from the connection unless a
            // caller overrides this.
            VideoPlayBackResolution = VideoPlaybackResolutonType.BandWidth;
        }

        public override void OnCreate ()
        {
            base.OnCreate();

            // With hall of fame, the map is keyed by the enum names' Value() strings; without it,
            // the single entry is keyed by the localized sidebar text, still mapping to the local
            // gallery id.
            if (Constants.AppFlavorHasHallOfFame) {
                if (Constants.AppFlavor == AppFlavor.DieHardFan) {
                    this.GalleryThemes = new Dictionary<string, string> {
                        { GalleryTheme.LocalGallery.Value (), MyGalleryId },
                        { GalleryTheme.FanGallery.Value (), FanGalleryId },
                        { GalleryTheme.HallOfFame.Value (), HallOfFameDHFGalleryId }
                    };
                }
            } else {
                this.GalleryThemes = new Dictionary<string, string> {
                    { "MY GALLERY".Localized ("sidebar_my_gallery"), MyGalleryId }
                };
            }

            // Clearing the id means the next theme change always differs from it and so always
            // reloads or refreshes.
            this._CurrentThemeId = null;
            this.CurrentTeam = null;
        }

        public async Task OnGalleryThemeChanged (string galleryName)
        {
            // Indexing GalleryThemes in the log call means an unknown name throws here, before the
            // theme checks below.
            Log.ForContext ("TAG", TAG).Information ("OnGalleryThemeChanged: name:{name}, id:{id}", galleryName, this.GalleryThemes[galleryName]);
            AnalyticsApi.LogEvent ("Gallery-ThemeChanged", new Dictionary<string, string> { { "Gallery", galleryName } });

            string themeId;
            // The local gallery needs no remote fetch: it only reloads the view, with true, and
            // only when the id actually changes; the method then returns without refreshing.
            if (galleryName.Equals (GalleryTheme.LocalGallery.Value ())) {
                themeId = GalleryThemes[galleryName];

                if (themeId != this._CurrentThemeId) {
                    this._CurrentThemeId = themeId;

                    if (this.ViewController != null) {
                        this.ViewController.Reload (true);
                    }
                }
                return;
            }

            // Remote theme ids come from the constants rather than the map; any name that matches
            // none of the three themes throws ArgumentOutOfRangeException.
            if (galleryName.Equals (GalleryTheme.FanGallery.Value ())) {
                themeId = FanGalleryId;
            } else if (galleryName.Equals (GalleryTheme.HallOfFame.Value ())) {
                themeId = HallOfFameDHFGalleryId;
            } else {
                throw new ArgumentOutOfRangeException ();
            }

            // Selecting the theme already current does nothing; otherwise the new id is stored
            // first, because RefreshRemoteGallery reads it from the field, and the full refresh is
            // awaited.
            if (this._CurrentThemeId == null || themeId != this._CurrentThemeId) {
                this._CurrentThemeId = themeId;
                await this.RefreshRemoteGallery (true, RefreshSource.ThemeChanged);
            }
        }

        public async Task OnFilterTeam(string galleryName)
        {
            // CurrentTeam is dereferenced for logging and analytics, so it must be set before this
            // is called.
            Log.ForContext("TAG", TAG).Information("OnFilterTeam: galleryName:{name}, teamId:{id}", galleryName, this.CurrentTeam.id);
            AnalyticsApi.LogEvent("Gallery-FilterTeam", new Dictionary<string, string> { { "School", this.CurrentTeam.school }, { "TeamId", this.CurrentTeam.id } });

            // Always a full refresh; the team id only reaches the request when the current theme
            // is the fan gallery.
            await this.RefreshRemoteGallery(true, RefreshSource.ThemeChanged);

        }

        /// <summary>
        /// Builds an image item from the team's gallery thumbnail, putting the same URL into
        /// standardRes, lowRes and thumbnailUrl so every GetMediaUrl branch returns it. It returns
        /// null when there is no team or the thumbnail is empty.
        /// </summary>
        public RemoteGalleryItem GetSchoolThumbnail()
        {
            RemoteGalleryItem item = null;
            if (this.CurrentTeam != null)
            {
                if (string.IsNullOrEmpty(this.CurrentTeam.galleryThumbnail))
                {
                    Log.ForContext("TAG", TAG).Information("Gallery Thumbnail is null for {school}", this.CurrentTeam.school);
                }
                else
                {
                    item = new RemoteGalleryItem();
                    item.media = new RemoteGalleryMediaModel();
                    item.media.mediaType = GalleryMediaType.Image;
                    item.media.standardRes = new RemoteGalleryMediaItemModel();
                    item.media.standardRes.url = this.CurrentTeam.galleryThumbnail;
                    item.media.lowRes = new RemoteGalleryMediaItemModel();
                    item.media.lowRes.url = this.CurrentTeam.galleryThumbnail;
                    item.thumbnailUrl = this.CurrentTeam.galleryThumbnail;
                }
            }

            return item;
        }

        /// <summary>
        /// Shows the HUD, awaits the gallery manager's fetch, hides the HUD and reloads with false
        /// whether the fetch succeeded or not, then returns the manager's result. Without a view
        /// controller the fetch still runs, but nothing is shown or logged to analytics.
        /// </summary>
        public async Task<bool> RefreshRemoteGallery (bool fullRefresh, RefreshSource refreshSource)
        {
            var success = false;

            // The theme id is read once here, so a theme change made while the fetch is awaited
            // does not alter this request.
            var themeId = this._CurrentThemeId;

            if (this.ViewController != null) {
                this.ViewController.ShowLoadingHUD ();
            }

            string teamId = null;
            // Every other theme sends a null team id; the fan gallery sends null too when no team
            // is selected.
            if (themeId == FanGalleryId)
            {
                teamId = this.CurrentTeam == null ? null : this.CurrentTeam.id;
            }

            success = await this._ApplicationManager.GalleryManager.GetRemoteGallery(fullRefresh, themeId, teamId);

            if (this.ViewController != null) {
                this.ViewController.HideLoadingHUD ();
                if (success) {
                    Log.ForContext ("TAG", TAG).Information ("Gallery refresh succeeded");
                    this.ViewController.Reload (false);
                } else {
                    Log.ForContext ("TAG", TAG).Warning ("Gallery refresh failed");
                    this.ViewController.Reload (false);
                } 

                // Internal refreshes are not recorded; every other source logs its name and the
                // success flag.
                if (refreshSource != RefreshSource.Internal) {
                    AnalyticsApi.LogEvent ("Gallery-RefreshRemoteGallery", new Dictionary<string, string> { { "RefreshSource", refreshSource.ToString () }, { "Success", success.ToString () } });
                }
            }
            return success;
        }

        public Uri GetMediaUrl (object galleryItem)
        {
            Uri uri;
            // Local items play their own Url; on a simulator, local videos are switched to a fixed
            // remote video address.
            if (galleryItem is LocalGalleryItem) {
                var localGalleryItem = (LocalGalleryItem)galleryItem;
                uri = localGalleryItem.Url;
                if (localGalleryItem.MediaType == GalleryMediaType.Video && DeviceUtils.IsSimulator()) {
                    uri = new Uri("https://clips.vorwaerts-gmbh.de/big_buck_bunny.mp4");
                }
            } else {
                RemoteGalleryItem remoteGalleryItem = galleryItem as RemoteGalleryItem;
                String url;
                // In the kiosk runtime the resolution setting decides first: Low and Standard pick
                // that URL outright, and only BandWidth falls through to the connectivity rules.
                if (Constants.RuntimeEnvironment == RuntimeEnvironment.FreeplayKiosk) {
                    if (VideoPlayBackResolution == VideoPlaybackResolutonType.Low) {
                        url = remoteGalleryItem.media.lowRes.url;
                    }
                    else if (VideoPlayBackResolution == VideoPlaybackResolutonType.Standard)
                    {
                        url = remoteGalleryItem.media.standardRes.url;
                    }
                    else if (!ApplicationManager.Instance.Reachability.IsConnected)
                    {
                        // Offline, the standard URL is used only when the downloader already has
                        // it cached; otherwise the low-resolution URL is used. For example, kiosk,
                        // BandWidth, offline, standard cached gives the standard URL.
                        if (CachedHttpDownloader.UrlIsCached(remoteGalleryItem.media.standardRes.url))
                        {
                            url = remoteGalleryItem.media.standardRes.url;
                        }
                        else
                        {
                            url = remoteGalleryItem.media.lowRes.url;
                        }
                    }
                    else if (ApplicationManager.Instance.Reachability.HasBroadbandConnection())
                    {
                        url = remoteGalleryItem.media.standardRes.url;
                    }
                    else
                    {
                        url = remoteGalleryItem.media.lowRes.url;
                    }
                } else if (!ApplicationManager.Instance.Reachability.IsConnected) {
                    if (CachedHttpDownloader.UrlIsCached (remoteGalleryItem.media.standardRes.url)) {
                        url = remoteGalleryItem.media.standardRes.url;
                    } else {
                        url = remoteGalleryItem.media.lowRes.url;
                    }
                } else if (ApplicationManager.Instance.Reachability.HasBroadbandConnection ()) {
                    url = remoteGalleryItem.media.standardRes.url;
                } else {
                    url = remoteGalleryItem.media.lowRes.url;
                }
                uri = new Uri (url);
            }
            return uri;
        }

        /// <summary>
        /// A null item throws at once; otherwise the like goes through VerifyAndLike, which
        /// receives finishedAction.
        /// </summary>
        public void OnLikeButtonTapped (RemoteGalleryItem galleryItem, Action<bool> finishedAction)
        {
            if (galleryItem == null)
                throw new NullReferenceException ("galleryItem is null");
            this.VerifyAndLike (galleryItem, finishedAction);
        }

        /// <summary>
        /// Only remote items can be flagged; any other non-null object, or a missing view
        /// controller, is ignored without a prompt.
        /// </summary>
        public void OnFlagButtonTapped (object galleryItem)
        {
            if (galleryItem == null)
                throw new NullReferenceException ("galleryItem is null");

            var remoteGalleryItem = galleryItem as RemoteGalleryItem;
            if (remoteGalleryItem != null && this.ViewController != null) {
                ViewController.ShowFlagPrompt ("Flag Content".Localized ("flag_content_title"), 
                                               "Are you sure you want to flag this post as inappropriate?".Localized ("flag_content_message"),
                    isFlag => {
                        if (isFlag) {
                            // On a successful flag the action sheet is hidden; a canceled prompt
                            // is logged as an unsuccessful flag with reason Canceled.
                            VerifyAndFlag (remoteGalleryItem, success => {
                                if (success && this.ViewController != null) {
                                    this.ViewController.HideGalleryActions ();
                                }
                            });
                        } else {
                            AnalyticsApi.LogEvent ("Gallery-ItemFlag", new Dictionary<string, string> {
                                { "Success", false.ToString () },
                                { "FailureReason", "Canceled" }
                            });
                        }
                    });

            }
        }

        /// <summary>
        /// Forwards the sender and item to the native share view when a view controller is
        /// attached.
        /// </summary>
        public void OnShareButtonTapped (object sender, object galleryItem)
        {
            if (this.ViewController != null) {
                this.ViewController.ShowNativeShareView (sender, galleryItem);
            }
        }

        /// <summary>
        /// Resolves each mask id through the content manager in order, dropping ids it cannot find,
        /// then hands the list to TryOnMasks.
        /// </summary>
        private void DoTryOnLocalGalleryItem (LocalGalleryItem item)
        {
            var masks = new List<MaskModel> ();
            foreach (string maskId in item.MaskIds) {
                var mask = this._ApplicationManager.ContentManager.FindMaskById (maskId);
                if (mask != null) {
                    masks.Add (mask);
                }
            }
            this.TryOnMasks (masks);
        }

        /// <summary>
        /// The same lookup as for local items, over the remote item's masks list.
        /// </summary>
        private void DoTryOnRemoteGalleryItem (RemoteGalleryItem item)
        {
            var masks = new List<MaskModel> ();
            for (int i = 0; i < item.masks.Count; i++) {
                var mask = this._ApplicationManager.ContentManager.FindMaskById (item.masks[i]);
                if (mask != null) {
                    masks.Add (mask);
                }
            }
            this.TryOnMasks (masks);
        }

        private void TryOnMasks (List<MaskModel> masks)
        {
            // The animated view flag and the mask list are set before OnApplyMasks runs, so the
            // main view sees them when it applies the masks. OnApplyMasks needs at least one mask,
            // so a post whose masks are all unknown keeps the current ones.
            this._ApplicationManager.MainViewManager.ShouldShowAnimatedCheersView = true;
            this._ApplicationManager.UpdateMasksToApply (masks);
            if (masks.Count > 0) {
                this._ApplicationManager.MainViewManager.OnApplyMasks (masks);
            }

            // After the masks are set, the user goes to the main view if calibration is done,
            // otherwise to the calibration view first.
            if (this.ViewController != null) {
                if (this._ApplicationManager.IsCalibrated) {
                    this.ViewController.ShowMainView ();
                } else {
                    this.ViewController.ShowCalibrationView ();
                }
            }
        }

        /// <summary>
        /// Non-local items are ignored. When the post's team is unknown or there is no view
        /// controller nothing happens; when the team is not the content manager's current team its
        /// content is loaded before try-on, and otherwise try-on runs at once.
        /// </summary>
        public void OnLocalTryOnButtonTapped (object galleryItem)
        {
            LocalGalleryItem localGalleryItem = galleryItem as LocalGalleryItem;
            if (localGalleryItem == null) {
                return;
            }

            AnalyticsApi.LogEvent ("LocalGallery-ItemTryOn");
            TeamModel team = this._ApplicationManager.ContentManager.FindTeamById (localGalleryItem.Team);
            if (team != null && this.ViewController != null) {
                if (this._ApplicationManager.ContentManager.CurrentTeam == null || team.id != this._ApplicationManager.ContentManager.CurrentTeam.id) {
                    // The progress overlay is hidden only by the success path; a failure shows the
                    // error toast.
                    this.ViewController.ShowProgressOverlay (string.Format ("Loading {0}...".Localized ("load_named_team"), team.name));

                    // The delegates are declared as null first so each lambda can refer to itself
                    // and the others when it unsubscribes. A manifest failure detaches all three
                    // too, as in the remote try-on.
                    Action downloadFailedAction = null;
                    Action<int> downloadProgress = null;
                    Action<bool> downloadFinishAction = null;
                    downloadFailedAction = (() => {
                        this._ApplicationManager.ContentManager.DownloadManifestFailed -= downloadFailedAction;
                        this._ApplicationManager.ContentManager.BulkDownloadContentProgress -= downloadProgress;
                        this._ApplicationManager.ContentManager.BulkDownloadContentFinished -= downloadFinishAction;

                        MiscUtils.RunOnUIThread (() => {
                            if (this.ViewController != null) {
                                this.ViewController.ShowToastOverlay ("Error loading content.".Localized ("load_team_failed"));
                            }
                        });
                    });
                    // Each progress value is forwarded to the view on the UI thread.
                    downloadProgress = (progress => MiscUtils.RunOnUIThread (() => {
                        if (this.ViewController != null) {
                            this.ViewController.UpdateDownloadingProgress (progress);
                        }
                    }));
                    downloadFinishAction = (success => {
                        // All three handlers detach here before anything else, so a later bulk download
                        // started by another tap does not call this closure again. A handler that
                        // stayed attached would run this try-on a second time.
                        this._ApplicationManager.ContentManager.DownloadManifestFailed -= downloadFailedAction;
                        this._ApplicationManager.ContentManager.BulkDownloadContentProgress -= downloadProgress;
                        this._ApplicationManager.ContentManager.BulkDownloadContentFinished -= downloadFinishAction;

                        MiscUtils.RunOnUIThread (() => {
                            if (this.ViewController != null) {
                                if (success) {
                                    this.DoTryOnLocalGalleryItem (localGalleryItem);
                                    this.ViewController.HideProgressOverlay ();
                                } else {
                                    this.ViewController.ShowToastOverlay ("Error loading content.".Localized ("load_team_failed"));
                                }
                            }
                        });
                    });
                    // The handlers are attached before LoadManifestForTeam starts, so events
                    // raised during that call reach them.
                    this._ApplicationManager.ContentManager.DownloadManifestFailed += downloadFailedAction;
                    this._ApplicationManager.ContentManager.BulkDownloadContentProgress += downloadProgress;
                    this._ApplicationManager.ContentManager.BulkDownloadContentFinished += downloadFinishAction;

                    this._ApplicationManager.ContentManager.LoadManifestForTeam (team);

                } else {
                    this.DoTryOnLocalGalleryItem (localGalleryItem);
                }

            }
        }

        /// <summary>
        /// Follows the same flow as the local try-on, looking the team up by the remote item's team
        /// field instead.
        /// </summary>
        public void OnRemoteTryOnButtonTapped (object galleryItem)
        {
            var remoteGalleryItem = galleryItem as RemoteGalleryItem;
            if (remoteGalleryItem == null) {
                return;
            }

            AnalyticsApi.LogEvent ("Gallery-ItemTryOn");
            var teamModel = this._ApplicationManager.ContentManager.FindTeamById (remoteGalleryItem.team);
            if (teamModel != null && this.ViewController != null) {
                if (this._ApplicationManager.ContentManager.CurrentTeam == null || teamModel.id != this._ApplicationManager.ContentManager.CurrentTeam.id) {
                    this.ViewController.ShowProgressOverlay (string.Format ("Loading {0}...".Localized ("load_named_team"), teamModel.name));

                    Action downloadFailedAction = null;
                    Action<int> downloadProgressAction = null;
                    Action<bool> downloadFinishAction = null;
                    downloadFailedAction = (() => {
                        this._ApplicationManager.ContentManager.DownloadManifestFailed -= downloadFailedAction;
                        this._ApplicationManager.ContentManager.BulkDownloadContentProgress -= downloadProgressAction;
                        this._ApplicationManager.ContentManager.BulkDownloadContentFinished -= downloadFinishAction;

                        MiscUtils.RunOnUIThread (() => {
                            if (this.ViewController != null) {
                                this.ViewController.ShowToastOverlay ("Error loading content.".Localized ("load_team_failed"));
                            }
                        });
                    });
                    downloadProgressAction = (progress => MiscUtils.RunOnUIThread (() => {
                        if (this.ViewController != null) {
                            this.ViewController.UpdateDownloadingProgress (progress);
                        }
                    }));
                    downloadFinishAction = (success => {
                        this._ApplicationManager.ContentManager.DownloadManifestFailed -= downloadFailedAction;
                        this._ApplicationManager.ContentManager.BulkDownloadContentProgress -= downloadProgressAction;
                        this._ApplicationManager.ContentManager.BulkDownloadContentFinished -= downloadFinishAction;

                        // The success check runs on the calling thread; each branch then moves its
                        // view work onto the UI thread.
                        if (success) {
                            MiscUtils.RunOnUIThread (() => {
                                if (this.ViewController != null) {
                                    this.DoTryOnRemoteGalleryItem (remoteGalleryItem);
                                    this.ViewController.HideProgressOverlay ();
                                }
                            });
                        } else {
                            MiscUtils.RunOnUIThread (() => {
                                if (this.ViewController != null) {
                                    this.ViewController.ShowToastOverlay ("Error loading content.".Localized ("load_team_failed"));
                                }
                            });
                        }
                    });
                    this._ApplicationManager.ContentManager.DownloadManifestFailed += downloadFailedAction;
                    this._ApplicationManager.ContentManager.BulkDownloadContentProgress += downloadProgressAction;
                    this._ApplicationManager.ContentManager.BulkDownloadContentFinished += downloadFinishAction;
                    this._ApplicationManager.ContentManager.LoadManifestForTeam (teamModel);

                } else {
                    this.DoTryOnRemoteGalleryItem (remoteGalleryItem);
                }
            }
        }

        /// <summary>
        /// Only local items can be deleted, and only with a view controller attached. After
        /// confirmation, an item with no ID is removed from the device directly and one with an ID
        /// goes through VerifyAndDelete.
        /// </summary>
        public void OnDeleteButtonTapped (object galleryItem)
        {
            LocalGalleryItem localGalleryItem = galleryItem as LocalGalleryItem;
            if (localGalleryItem == null || this.ViewController == null) {
                return;
            }

            // Shared completion for both delete paths: on success it hides the action sheet and
            // reloads the gallery with true.
            Action<bool> deleteAction = success => {
                if (success && this.ViewController != null) {
                    this.ViewController.HideGalleryActions ();
                    this.ViewController.Reload (true);
                }
            };
            ViewController.ShowDeletePrompt ("Delete".Localized ("delete_post_title"), "Do you want to delete this post?".Localized ("delete_post_message"), 
                shouldDelete => {
                    if (shouldDelete) {
                        if (string.IsNullOrEmpty (localGalleryItem.ID)) {
                            // Analytics and the completion run only when the device delete returns
                            // true.
                            if (this._ApplicationManager.GalleryManager.DeleteLocalGalleryItemOnDevice (localGalleryItem)) {
                                AnalyticsApi.LogEvent ("Gallery-ItemDelete", new Dictionary<string, string> { { "Success", true.ToString () } });
                                deleteAction.Invoke (true);
                            }
                        }
                        else {
                            this.VerifyAndDelete (localGalleryItem, deleteAction);
                        }
                        
                    } else {
                        // A declined prompt is logged as an unsuccessful delete with reason
                        // Canceled.
                        AnalyticsApi.LogEvent ("Gallery-ItemDelete", new Dictionary<string, string> {
                            { "Success", false.ToString () },
                            { "FailureReason", "Canceled" }
                        });
                    }
                });
        }

        public void OnShareToPublicButtonTapped (LocalGalleryItem galleryItem, Action<bool> finishedAction)
        {
            // The flag is set before VerifyAndUpload is called, so it is already in place when the
            // upload flow runs.
            this.ShowSharePublicPrompt = true;
            this.VerifyAndUpload (SharedFrom.GalleryPublicShare, galleryItem, finishedAction);
        }

        /// <summary>
        /// Asks for confirmation, logs the answer either way, and calls VerifyAndHide only on yes;
        /// it differs from OnHideFromPublicButtonTapped only in its message text.
        /// </summary>
        public void OnRemoveFromPublicButtonTapped (LocalGalleryItem galleryItem, Action<bool> finishedAction)
        {
            if (this.ViewController == null) {
                return;
            }

            ViewController.ShowDeletePrompt ("Hide".Localized ("hide_post_title"), "Are you sure you want to remove from the public gallery?".Localized ("remove_from_public_gallery"), hideRemotely => {
                AnalyticsApi.LogEvent ("Gallery-HideRemoteResponse", new Dictionary<string, string> { { "Result", hideRemotely.ToString () } });
                if (!hideRemotely) {
                    return;
                }

                this.VerifyAndHide (galleryItem, finishedAction);
            });
        }

        /// <summary>
        /// The same confirm, log and VerifyAndHide flow as OnRemoveFromPublicButtonTapped, with the
        /// hide message.
        /// </summary>
        public void OnHideFromPublicButtonTapped (LocalGalleryItem galleryItem, Action<bool> finishedAction)
        {
            if (this.ViewController != null) {
                ViewController.ShowDeletePrompt ("Hide".Localized ("hide_post_title"), "Do you want to hide from the public gallery?".Localized ("hide_post_message"), hideRemotely => {
                    AnalyticsApi.LogEvent ("Gallery-HideRemoteResponse", new Dictionary<string, string> { { "Result", hideRemotely.ToString () } });
                    if (!hideRemotely) {
                        return;
                    }

                    this.VerifyAndHide (galleryItem, finishedAction);
                    
                });
            }
        }

        /// <summary>
        /// Passes the item and its view to the local action sheet when a view controller is
        /// attached.
        /// </summary>
        public void OnLocalGalleryActionsButtonTapped (LocalGalleryItem galleryItem, object itemView)
        {
            if (this.ViewController != null) {
                this.ViewController.ShowLocalGalleryActions (galleryItem, itemView);
            }
        }

        public void OnRemoteGalleryActionsButtonTapped (RemoteGalleryItem galleryItem, object itemView)
        {
            if (this.ViewController != null) {
                this.ViewController.ShowRemoteGalleryActions (galleryItem, itemView);
            }
        }

        public void OnGridItemSelected(int index)
        {
            if (this.ViewController != null)
            {
                if (this.CurrentTeam != null)
                {
                    // subtract 1 from index to account for 1st index being used as a filter on fan gallery

                    index = index - 1;
                    // Worked example: with a team set, index 3 opens item 2, and index 0 would
                    // become -1 and is clamped back to 0; with no team the index is passed
                    // unchanged.
                    if(index < 0)
                    {
                        index = 0;
                    }
                }

                this.ViewController.ShowFanListGallery(index);
            }
        }

        public void OnBackButtonTapped()
        {
            // The team filter is cleared before dismissing, so a later refresh or
            // GetSchoolThumbnail sees no team.
            this.CurrentTeam = null;
            AnalyticsApi.LogEvent ("Gallery-Back");
            if (this.ViewController != null)
            {
                this.ViewController.Dismiss();
            }
        }

        /// <summary>
        /// Records only an analytics event with whether the item was local; playback itself is not
        /// touched.
        /// </summary>
        public void OnPlay (bool isLocal)
        {
            AnalyticsApi.LogEvent ("Gallery-ItemPlay", new Dictionary<string, string> {
                { "IsLocal", isLocal.ToString () }
            });
        }

        /// <summary>
        /// Records only the stop reason in analytics.
        /// </summary>
        public void OnStop (StopPlayingReason stopReason)
        {
            AnalyticsApi.LogEvent ("Gallery-ItemStop", new Dictionary<string, string> { {"StopReason", stopReason.ToString()} });
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that is not in GalleryThemes.
        /// </summary>
        public bool IsLocalGalleryTheme (string galleryName)
        {
            return this.GalleryThemes[galleryName] == MyGalleryId;
        }

        /// <summary>
        /// Compares the stored id, so this is false until a theme has been chosen.
        /// </summary>
        public bool IsFanGalleryTheme()
        {
            return this._CurrentThemeId == FanGalleryId;
        }

        /// <summary>
        /// The base view controller cast with as, so it is null both when none is attached and when
        /// it is not an IGalleryViewController; every null check in this class covers both cases.
        /// </summary>
        protected IGalleryViewController ViewController
        {
            get
            {
                return base.ViewController as IGalleryViewController;
            }
        }
    }
}
