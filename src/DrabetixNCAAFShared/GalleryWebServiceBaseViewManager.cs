/*
 * Runs the public fan-gallery operations (upload, show, hide, delete, like and flag) between a
 * view controller and the app's authentication and gallery managers, and logs each outcome to
 * Flurry analytics. Upload, show, hide and delete first pass the user's age check. They then
 * record the pending action and item in fields and start authentication with this object as the
 * IAuthenticator, and OnAuthSucceeded later reads those fields to run the matching GalleryManager
 * call. Like and flag go straight to GalleryManager with no age check or authentication. All
 * operations share one completion-callback field, so starting a second operation before the first
 * finishes replaces the first one's callback and item. OnEnter must supply the view controller
 * before any operation, and after every await the controller is checked again because OnExit may
 * have cleared it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelreBex.AuthenticationManagerXamarin;
using SelreBex.ValdaLio;
using SelreBex.ValdaLio.Gallery;
using SelreBex.MiscUtilsXamarin;

using Flurry.Analytics.Portable;

using Serilog;

namespace SelreBex.DrabetixNCAAFShared
{
    /// <summary>
    /// Implements IAuthenticator so it can be passed to AuthenticationManager.Auth, which drives
    /// the auth-gated operations; subclasses reach the view controller, the current item and the
    /// prompt flag through the protected members.
    /// </summary>
    public class GalleryWebServiceBaseViewManager : IAuthenticator
    {
        #region Fields
        /// <summary>
        /// Appended to the view controller's type name to build a per-screen preference key, so the
        /// "always share" choice is remembered separately for each share UI.
        /// </summary>
        private static readonly String AlwaysShareRemotelyKeySuffix = "AlwaysShareRemotely";

        private static readonly string TAG = "GalleryWebServiceBaseViewManager";

        protected readonly ApplicationManager _ApplicationManager;

        /// <summary>
        /// Local item that the pending auth-gated operation (upload, show, hide or delete) acts on
        /// once authentication succeeds; UpdateLocation also reads it after a successful upload or
        /// show.
        /// </summary>
        protected LocalGalleryItem _GalleryItemToOperate;

        protected Boolean ShowSharePublicPrompt;
        /// <summary>
        /// Set when the user picks Always in the share prompt; the preference is written only after
        /// the upload or show succeeds, and the flag is cleared at the end of OnAuthSucceeded and
        /// in OnAuthFailed.
        /// </summary>
        private Boolean _SetAlwayShareRemotelyPrefPendingAuthorization;

        /// <summary>
        /// Completion callback for whichever operation is in flight; each Verify* method overwrites
        /// it, so it always belongs to the most recent call.
        /// </summary>
        private Action<Boolean> _OperationFinishedAction;

        private System.Threading.Timer _AutoHideTimer;

        /// <summary>
        /// Remote item being liked or flagged; these paths do not use _GalleryItemToOperate.
        /// </summary>
        private RemoteGalleryItem _RemoteGalleryItemToAction;

        /// <summary>
        /// Selects the branch OnAuthSucceeded and OnAuthFailed take; it defaults to Upload (value
        /// 0) until a Start* method sets it.
        /// </summary>
        private RemoteAction _RemoteAction;
        #endregion

        #region Constructors
        public GalleryWebServiceBaseViewManager(ApplicationManager applicationManager)
        {
            _ApplicationManager = applicationManager;
        }
        #endregion

        #region Life Cycle
        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// Resets the share-prompt flag and attaches the controller and age-verification view that
        /// every later operation depends on; face painting is paused only if the application
        /// manager is initialized.
        /// </summary>
        public virtual void OnEnter(IGalleryWebServiceBaseViewController viewController, IAgeVerificationView ageVerificationView)
        {
            ShowSharePublicPrompt = false;

            ViewController = viewController;
            AgeVerificationView = ageVerificationView;

            if (ApplicationManager.Instance.IsInitialized)
            {
                ApplicationManager.Instance.FacePaintManager.Stop();
            }
        }

        /// <summary>
        /// The controller is kept while the auth UI or share prompt is up, because pending
        /// callbacks (auth results, the prompt answer) still need it; otherwise it is cleared, and
        /// in-flight async work sees null after its await and stops.
        /// </summary>
        public virtual void OnExit()
        {
            if (!IsShowAuthUI && !ShowSharePublicPrompt)
            {
                ViewController = null;
            }

            if (ApplicationManager.Instance.IsInitialized)
            {
                ApplicationManager.Instance.FacePaintManager.Start();
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Asks the user whether to post to the public gallery unless a remembered Always answer
        /// skips the prompt, then age-verifies and authenticates. If no controller is attached, it
        /// finishes at once with false.
        /// </summary>
        public void VerifyAndUpload(SharedFrom sharedFrom, LocalGalleryItem galleryItem, Action<Boolean> finishedAction)
        {
            _OperationFinishedAction = finishedAction;

            if (ViewController == null)
            {
                _OperationFinishedAction(false);

                return;
            }

            // Deferred age check; on success, an item with an empty or null ID is sent through the
            // Upload path, while one that already has an ID goes through the Show path.
            Action verifyUserAge = new Action(() =>
            {
                _ApplicationManager.AuthenticationManager.VerifyUserAge(
                    this.AgeVerificationView,
                    () =>
                    {
                        if (String.IsNullOrEmpty(galleryItem.ID))
                        {
                            this.StartRemoteShare(galleryItem);
                        }
                        else
                        {
                            this.StartRemoteShow(galleryItem);
                        }
                    }
                );
            });

            // Example: for a controller type named ShareView, the key is
            // "ShareViewAlwaysShareRemotely"; String.Join with an empty separator just
            // concatenates the two parts.
            var alwaysShareRemotelyPrefKey = String.Join(String.Empty, this.ViewController.GetType().Name, AlwaysShareRemotelyKeySuffix);

            var alwaysShareRemotely = PreferencesUtils.GetBoolPreference(alwaysShareRemotelyPrefKey, false);

            // A stored Always answer skips the prompt and its analytics and goes directly to the
            // age check.
            if (alwaysShareRemotely)
            {
                verifyUserAge();

                return;
            }
            
            var titleText = "Join the Fan Gallery!".Localized("share_post_title");
            var messageText = "Show everyone what team you're on!\nPost your Diehard Fan pic or video in\n our pubilc gallery.".Localized("share_post_message");

            this.ViewController.ShowShareRemotelyPrompt(
                titleText,
                messageText,
                (shareRemotely) =>
                {
                    // The answer may arrive after the screen was left, in which case nothing is
                    // logged and the finished callback is not called.
                    if (this.ViewController != null)
                    {
                        AnalyticsApi.LogEvent(
                            "Share-ShareRemoteResponse",
                            new Dictionary<String, String>()
                            {
                                { "Result", shareRemotely.ToString() },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                        
                        switch (shareRemotely)
                        {
                            // Yes logs a successful public share (isLocal true, empty share
                            // target) and then continues to the age check below.
                            case ShareRemotelyResult.Yes:
                                this.OnUserShared(true, true, sharedFrom, galleryItem.MediaType, String.Empty);
                                break;

                            // No logs a declined share and completes with true, because declining
                            // is a normal outcome rather than an error; returning here skips the
                            // age check.
                            case ShareRemotelyResult.No:
                                this.OnUserShared(false, true, sharedFrom, galleryItem.MediaType, String.Empty, "User did not want to share to public gallery");

                                _OperationFinishedAction(true);

                                return;

                            // Always is not persisted yet; it only marks the preference to be
                            // written once the upload or show actually succeeds.
                            case ShareRemotelyResult.Always:
                                _SetAlwayShareRemotelyPrefPendingAuthorization = true;
                                break;
                        }

                        this.ShowSharePublicPrompt = false;

                        verifyUserAge();
                    }
                }
            );
        }

        /// <summary>
        /// Hide requires age verification and then authentication; with no controller attached,
        /// nothing happens and finishedAction is never called.
        /// </summary>
        public void VerifyAndHide(LocalGalleryItem galleryItem, Action<Boolean> finishedAction)
        {
            if (ViewController != null)
            {
                _OperationFinishedAction = finishedAction;

                _ApplicationManager.AuthenticationManager.VerifyUserAge(
                    this.AgeVerificationView,
                    () =>
                    {
                        this.StartRemoteHide(galleryItem);
                    }
                );
            }
        }

        /// <summary>
        /// Like needs no age check or authentication. A null item throws only while a controller is
        /// attached; without a controller, the call is ignored.
        /// </summary>
        public void VerifyAndLike(RemoteGalleryItem galleryItem, Action<Boolean> finishedAction)
        {
            if (ViewController != null)
            {
                if (galleryItem == null)
                {
                    throw new NullReferenceException("galleryItem is null");
                }

                _OperationFinishedAction = finishedAction;

                this.StartRemoteLike(galleryItem);
            }
        }

        /// <summary>
        /// Flag follows the same rules as like: it throws on a null item only when a controller is
        /// attached, and otherwise ignores the call.
        /// </summary>
        public void VerifyAndFlag(RemoteGalleryItem galleryItem, Action<Boolean> finishedAction)
        {
            if (ViewController != null)
            {
                if (galleryItem == null)
                {
                    throw new NullReferenceException("galleryItem is null");
                }

                _OperationFinishedAction = finishedAction;

                this.StartRemoteFlag(galleryItem);
            }
        }

        /// <summary>
        /// Deletion of a local item is still routed through age verification and authentication,
        /// like the remote operations.
        /// </summary>
        public void VerifyAndDelete(LocalGalleryItem galleryItem, Action<Boolean> finishedAction)
        {
            if (ViewController != null)
            {
                _OperationFinishedAction = finishedAction;

                this._ApplicationManager.AuthenticationManager.VerifyUserAge(
                    this.AgeVerificationView,
                    () =>
                    {
                        this.StartDeletingLocalGalleryItem(galleryItem);
                    }
                );
            }
        }

        /// <summary>
        /// Records a share attempt in analytics under an event name chosen from sharedFrom. Success
        /// events carry the share target, and failure events carry the failure reason instead.
        /// Nothing is logged when no controller is attached.
        /// </summary>
        public void OnUserShared(Boolean succeeded, Boolean isLocal, SharedFrom sharedFrom, GalleryMediaType mediaType, String shareTarget = null, String failureReason = null)
        {
            if (this.ViewController != null)
            {
                // Stays empty for any SharedFrom value not listed below, so such an event is
                // logged with an empty name.
                var shareAction = String.Empty;

                switch (sharedFrom)
                {
                    case SharedFrom.GalleryNativeShare:
                        shareAction = "Gallery-NativeShare";

                        break;

                    case SharedFrom.GalleryPublicShare:
                        shareAction = "Gallery-PublicShare";

                        break;

                    case SharedFrom.ShareNativeShare:
                        shareAction = "Share-NativeShare";

                        break;

                    case SharedFrom.SharePublicShare:
                        shareAction = "Share-PublicShare";

                        break;

                    case SharedFrom.ShareMessengerShare:
                        shareAction = "Share-MessengerShare";

                        break;
                }

                var contentManager = ApplicationManager.Instance.ContentManager;

                if (succeeded)
                {
                    AnalyticsApi.LogEvent(
                        shareAction,
                        new Dictionary<String, String>()
                        {
                            { "Success", succeeded.ToString() },
                            { "IsLocal", isLocal.ToString() },
                            { "MediaType", mediaType.ToString() },
                            { "ShareTarget", shareTarget },
                            { "ShareUI", this.ViewController != null ? this.ViewController.GetType().Name : String.Empty },
                            { "Team", contentManager.CurrentTeam.school },
                            { "Mask", contentManager.CurrentMask.name }
                        }
                    );
                }
                else
                {
                    AnalyticsApi.LogEvent(
                        shareAction,
                        new Dictionary<String, String>()
                        {
                            { "Success", succeeded.ToString() },
                            { "IsLocal", isLocal.ToString() },
                            { "MediaType", mediaType.ToString() },
                            { "FailureReason", failureReason },
                            { "ShareUI", this.ViewController != null ? this.ViewController.GetType().Name : String.Empty },
                            { "Team", contentManager.CurrentTeam.school },
                            { "Mask", contentManager.CurrentMask.name }
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Each of the four Start* methods stores the action kind and item before calling Auth,
        /// because the auth result arrives later through OnAuthSucceeded or OnAuthFailed, which
        /// read these fields.
        /// </summary>
        private void StartRemoteShare(LocalGalleryItem item)
        {
            if (this.ViewController != null)
            {
                _RemoteAction = RemoteAction.Upload;
                _GalleryItemToOperate = item;

                // The progress overlay stays up until ShowAuthUI hides it or an auth result
                // handler replaces it with a toast or another overlay.
                this.ViewController.ShowProgressOverlay("Authenticating".Localized("authenticating"));

                _ApplicationManager.AuthenticationManager.Auth(this);
            }
        }

        private void StartRemoteShow(LocalGalleryItem item)
        {
            if (this.ViewController != null)
            {
                _RemoteAction = RemoteAction.Show;
                _GalleryItemToOperate = item;

                this.ViewController.ShowProgressOverlay("Authenticating".Localized("authenticating"));

                _ApplicationManager.AuthenticationManager.Auth(this);
            }
        }

        private void StartRemoteHide(LocalGalleryItem item)
        {
            if (this.ViewController != null)
            {
                _RemoteAction = RemoteAction.Hide;
                _GalleryItemToOperate = item;

                this.ViewController.ShowProgressOverlay("Authenticating".Localized("authenticating"));

                _ApplicationManager.AuthenticationManager.Auth(this);
            }
        }

        private void StartDeletingLocalGalleryItem(LocalGalleryItem item)
        {
            if (this.ViewController != null)
            {
                _RemoteAction = RemoteAction.Delete;
                _GalleryItemToOperate = item;

                this.ViewController.ShowProgressOverlay("Authenticating".Localized("authenticating"));

                _ApplicationManager.AuthenticationManager.Auth(this);
            }
        }

        /// <summary>
        /// Called during authentication when sign-in UI must be shown. It removes the progress
        /// overlay so the UI is not covered, and sets IsShowAuthUI so that OnExit keeps the
        /// controller while the auth screen is in front.
        /// </summary>
        public void ShowAuthUI(Object ui)
        {
            if (this.ViewController != null)
            {
                this.ViewController.HideProgressOverlay();

                IsShowAuthUI = true;

                this.ViewController.ShowAuthUI(ui);
            }
        }

        /// <summary>
        /// Counterpart to ShowAuthUI: it hides the sign-in UI and clears the flag, so a later
        /// OnExit releases the controller again.
        /// </summary>
        public void Dismiss()
        {
            if (this.ViewController != null)
            {
                this.ViewController.HideAuthUI();

                IsShowAuthUI = false;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and it reports completion only through
        /// _OperationFinishedAction. Whether the item is already liked is read first and passed to
        /// the gallery manager, making the call a toggle.
        /// </summary>
        private async void StartRemoteLike(RemoteGalleryItem galleryItem)
        {
            if (this.ViewController == null)
            {
                return;
            }

            _RemoteGalleryItemToAction = galleryItem;

            this.ViewController.ShowProgressOverlay(null);

            var alreadyLiked = _ApplicationManager.GalleryManager.HasUserLikedRemoteGalleryItem(_RemoteGalleryItemToAction);

            var actionSucceeded = await _ApplicationManager.GalleryManager.LikeRemoteGalleryItem(alreadyLiked, _RemoteGalleryItemToAction);

            // The controller may have been cleared by OnExit during the await; in that case no
            // toast, analytics or callback follows.
            if (this.ViewController == null)
            {
                return;
            }

            if (actionSucceeded)
            {
                // The toast matches the direction of the toggle: when alreadyLiked is true, the
                // call was an unlike.
                this.ViewController.ShowToastOverlay(alreadyLiked ? "Post Unliked".Localized("unlike_post_succeeded") : "Post Liked".Localized("like_post_succeeded"));

                AnalyticsApi.LogEvent(
                    "Gallery-ItemLike",
                    new Dictionary<String, String>()
                    {
                        { "Success", actionSucceeded.ToString() },
                        { "ShareUI", this.ViewController.GetType().Name }
                    }
                );
            }
            else
            {
                this.ViewController.ShowToastOverlay("Error liking post. Please check your internet connection and try again".Localized("like_post_failed"));

                AnalyticsApi.LogEvent(
                    "Gallery-ItemLike",
                    new Dictionary<String, String>()
                    {
                        { "Success", actionSucceeded.ToString() },
                        { "FailureReason", "WebServiceFail" },
                        { "ShareUI", this.ViewController.GetType().Name }
                    }
                );
            }

            if (_OperationFinishedAction != null)
            {
                _OperationFinishedAction(actionSucceeded);
            }
        }

        /// <summary>
        /// Like StartRemoteLike, this is async void and completes through the shared callback. A
        /// post the user has already flagged is rejected locally without a web call.
        /// </summary>
        private async void StartRemoteFlag(RemoteGalleryItem galleryItem)
        {
            if (this.ViewController == null)
            {
                return;
            }

            _RemoteGalleryItemToAction = galleryItem;

            this.ViewController.ShowProgressOverlay("Flagging Post".Localized("flag_post"));

            // On this already-flagged branch, the finished callback is not invoked, so the caller
            // is not told the operation ended.
            if (_ApplicationManager.GalleryManager.HasUserFlaggedRemoteGalleryItem(_RemoteGalleryItemToAction))
            {
                this.ViewController.ShowToastOverlay("You have already flagged this post".Localized("post_already_flagged"));

                AnalyticsApi.LogEvent(
                    "Gallery-ItemFlag",
                    new Dictionary<String, String>()
                    {
                        { "Success", false.ToString() },
                        { "FailureReason", "AlreadyFlagged" },
                        { "ShareUI", this.ViewController.GetType().Name }
                    }
                );
            }
            else
            {
                // Only this branch awaits, so it alone needs the controller check that follows.
                var actionSucceeded = await _ApplicationManager.GalleryManager.FlagRemoteGalleryItem(_RemoteGalleryItemToAction);

                if (this.ViewController == null)
                {
                    return;
                }

                if (actionSucceeded)
                {
                    this.ViewController.ShowToastOverlay("Post Flagged".Localized("flag_post_succeeded"));

                    AnalyticsApi.LogEvent(
                        "Gallery-ItemFlag",
                        new Dictionary<String, String>()
                        {
                            { "Success", actionSucceeded.ToString() },
                            { "ShareUI", this.ViewController.GetType().Name }
                        }
                    );
                }
                else
                {
                    this.ViewController.ShowToastOverlay("Error flagging post. Please check your internet connection and try again".Localized("flag_post_failed"));

                    AnalyticsApi.LogEvent(
                        "Gallery-ItemFlag",
                        new Dictionary<String, String>()
                        {
                            { "Success", actionSucceeded.ToString() },
                            { "FailureReason", "WebServiceFail" },
                            { "ShareUI", this.ViewController.GetType().Name }
                        }
                    );
                }

                if (_OperationFinishedAction != null)
                {
                    _OperationFinishedAction(actionSucceeded);
                }

                AnalyticsApi.LogEvent(
                    "Gallery-ItemFlag",
                    new Dictionary<String, String>()
                    {
                        { "Success", actionSucceeded.ToString() },
                        { "ShareUI", this.ViewController.GetType().Name }
                    }
                );
            }
        }

        /// <summary>
        /// Invoked once authentication completes. It runs the operation recorded by the Start* call
        /// and reports its result through the toast or overlay, analytics and the shared finished
        /// callback. Privacy is the inverse of the ShareLocation setting: with location sharing on,
        /// privacy is false.
        /// </summary>
        public async void OnAuthSucceeded()
        {
            if (this.ViewController == null)
            {
                return;
            }

            var privacy = !_ApplicationManager.SettingsViewManager.ShareLocation;

            switch (_RemoteAction)
            {
                case RemoteAction.Upload:
                    // UploadStarted and UploadFinished bracket the upload; UploadFinished runs on
                    // both the success and failure paths, but only if the controller survived the
                    // await.
                    this.ViewController.UploadStarted();

                    var galleryItemUploaded = await _ApplicationManager.GalleryManager.UploadToPublicGallery(_GalleryItemToOperate, privacy);

                    if (this.ViewController == null)
                    {
                        return;
                    }

                    if (galleryItemUploaded)
                    {
                        if (this._SetAlwayShareRemotelyPrefPendingAuthorization)
                        {
                            // The Always choice is saved under the same per-controller key that
                            // VerifyAndUpload reads, and only after a successful upload, so a
                            // failed upload leaves the prompt in place next time.
                            var alwaysShareRemotelyPrefKey = String.Join(String.Empty, this.ViewController.GetType().Name, AlwaysShareRemotelyKeySuffix);

                            PreferencesUtils.SetBoolPreference(alwaysShareRemotelyPrefKey, true);
                        }

                        // Location is attached only after the item exists in the public gallery;
                        // it is passed the same privacy value used for the upload.
                        UpdateLocation(privacy);

                        this.ViewController.ShowPublicShareSuccessOverlay("Successfully Uploaded".Localized("share_public_succeed"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemUpload",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemUploaded.ToString() },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }
                    else
                    {
                        this.ViewController.ShowToastOverlay("Share to public gallery failed. Please check your internet connection and try again".Localized("share_public_failed"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemUpload",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemUploaded.ToString() },
                                { "FailureReason", "WebServiceFail" },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }

                    this.ViewController.UploadFinished();

                    if (_OperationFinishedAction != null)
                    {
                        _OperationFinishedAction(galleryItemUploaded);
                    }
                    break;

                // Show makes an item that already has an ID public again. It shares the same
                // success message and the deferred Always preference with Upload, but has no
                // UploadStarted or UploadFinished calls.
                case RemoteAction.Show:
                    var galleryItemShown = await _ApplicationManager.GalleryManager.ShowToPublicGallery(_GalleryItemToOperate, privacy);

                    if (this.ViewController == null)
                    {
                        return;
                    }

                    if (galleryItemShown)
                    {
                        if (this._SetAlwayShareRemotelyPrefPendingAuthorization)
                        {
                            var alwaysShareRemotelyPrefKey = String.Join(String.Empty, this.ViewController.GetType().Name, AlwaysShareRemotelyKeySuffix);

                            PreferencesUtils.SetBoolPreference(alwaysShareRemotelyPrefKey, true);
                        }

                        UpdateLocation(privacy);

                        this.ViewController.ShowPublicShareSuccessOverlay("Successfully Uploaded".Localized("share_public_succeed"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemShow",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemShown.ToString() },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }
                    else
                    {
                        this.ViewController.ShowToastOverlay("Share to public gallery failed. Please check your internet connection and try again".Localized("share_public_failed"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemShow",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemShown.ToString() },
                                { "FailureReason", "WebServiceFail" },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }

                    if (_OperationFinishedAction != null)
                    {
                        _OperationFinishedAction(galleryItemShown);
                    }
                    break;

                case RemoteAction.Hide:
                    // Hide and Delete replace the "Authenticating" overlay with their own progress
                    // text before awaiting the gallery manager.
                    this.ViewController.ShowProgressOverlay("Hiding from gallery...".Localized("hide_post"));

                    var galleryItemHidden = await _ApplicationManager.GalleryManager.HideFromPublicGallery(_GalleryItemToOperate);

                    if (this.ViewController == null)
                    {
                        return;
                    }

                    if (galleryItemHidden)
                    {
                        this.ViewController.ShowToastOverlay("Hide from gallery succeeded".Localized("hide_post_succeeded"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemHide",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemHidden.ToString() },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }
                    else
                    {
                        this.ViewController.ShowToastOverlay("Hide from gallery failed. Please check your internet connection and try again".Localized("hide_post_failed"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemHide",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemHidden.ToString() },
                                { "FailureReason", "WebServiceFail" },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }

                    if (_OperationFinishedAction != null)
                    {
                        _OperationFinishedAction(galleryItemHidden);
                    }
                    break;

                case RemoteAction.Delete:
                    this.ViewController.ShowProgressOverlay("Deleting from gallery...".Localized("delete_post"));

                    // Deletion goes through GalleryManager.DeleteLocalGalleryItem for the stored
                    // local item.
                    var galleryItemDeleted = await _ApplicationManager.GalleryManager.DeleteLocalGalleryItem(_GalleryItemToOperate);

                    if (this.ViewController == null)
                    {
                        return;
                    }

                    if (galleryItemDeleted)
                    {
                        this.ViewController.ShowToastOverlay("Delete from gallery succeeded".Localized("delete_post_succeeded"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemDelete",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemDeleted.ToString() },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }
                    else
                    {
                        this.ViewController.ShowToastOverlay("Delete from gallery failed. Please check your internet connection and try again".Localized("delete_post_failed"));

                        AnalyticsApi.LogEvent(
                            "Gallery-ItemDelete",
                            new Dictionary<String, String>()
                            {
                                { "Success", galleryItemDeleted.ToString() },
                                { "FailureReason", "WebServiceFail" },
                                { "ShareUI", this.ViewController.GetType().Name }
                            }
                        );
                    }

                    if (_OperationFinishedAction != null)
                    {
                        _OperationFinishedAction(galleryItemDeleted);
                    }
                    break;
            }

            // Clears the pending Always choice for the next operation; the early returns after an
            // await exit before this line.
            _SetAlwayShareRemotelyPrefPendingAuthorization = false;
        }

        /// <summary>
        /// Logs an AuthFail event under the analytics name of the pending action, shows a failure
        /// toast and drops any pending Always choice. The finished callback is not called on this
        /// path.
        /// </summary>
        public void OnAuthFailed()
        {
            if (this.ViewController == null)
            {
                return;
            }

            String flurryEvent = null;

            switch (_RemoteAction)
            {
                case RemoteAction.Upload:
                    flurryEvent = "Gallery-ItemUpload";

                    break;

                case RemoteAction.Delete:
                    flurryEvent = "Gallery-ItemDelete";
                    break;

                case RemoteAction.Show:
                    flurryEvent = "Gallery-ItemShow";

                    break;

                case RemoteAction.Hide:
                    flurryEvent = "Gallery-ItemHide";
                    break;
            }

            // The switch covers all four RemoteAction values, so the null check only guards values
            // outside the enum.
            if (flurryEvent != null)
            {
                AnalyticsApi.LogEvent(
                    flurryEvent,
                    new Dictionary<String, String>()
                    {
                        { "Success", false.ToString() },
                        { "FailureReason", "AuthFail" },
                        { "ShareUI", this.ViewController.GetType().Name }
                    }
                );
            }

            this.ViewController.ShowToastOverlay("Failed to authenticate".Localized("authentication_failed"));
            _SetAlwayShareRemotelyPrefPendingAuthorization = false;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Starts the controller's location manager with a callback that sends each received
        /// location for the current item to the gallery manager. Exceptions from that async call
        /// are caught and logged under the class TAG so they do not escape the callback.
        /// </summary>
        private void UpdateLocation(Boolean privacy)
        {
            this.ViewController.EnableLocationManager(
                async geoLocationData =>
                {
                    try
                    {
                        await _ApplicationManager.GalleryManager.UpdateLocation(_GalleryItemToOperate, geoLocationData, privacy);
                    }
                    catch (Exception e)
                    {
                        Log.ForContext("TAG", TAG).Error(e, "Exception while updating location");
                    }
                }
            );
        }

        /// <summary>
        /// One-shot timer: it fires once after 1000 ms (the period of 0 disables repeats), hides
        /// the progress overlay on the UI thread, and then disposes of itself.
        /// </summary>
        private void AutoHideTimer()
        {
            _AutoHideTimer = new System.Threading.Timer(
                x =>
                {
                    MiscUtils.RunOnUIThread(
                        () =>
                        {
                            if (this.ViewController != null)
                            {
                                this.ViewController.HideProgressOverlay();
                            }
                        }
                    );

                    _AutoHideTimer.Dispose();
                    _AutoHideTimer = null;
                }, null, 1000, 0
            );
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set only through OnEnter and OnExit; null means no screen is attached, and every public
        /// operation and callback checks for that first.
        /// </summary>
        protected IGalleryWebServiceBaseViewController ViewController { get; private set; }

        protected IAgeVerificationView AgeVerificationView { get; private set; }

        /// <summary>
        /// True while the sign-in UI is shown; ShowAuthUI and Dismiss set and clear it, and OnExit
        /// reads it.
        /// </summary>
        private Boolean IsShowAuthUI { get; set; }
        #endregion
        #region RemoteAction
        /// <summary>
        /// Kind of auth-gated operation awaiting OnAuthSucceeded; Upload is explicitly 0, so it is
        /// also the default value of the field.
        /// </summary>
        private enum RemoteAction
        {
            Upload = 0,
            Delete,
            Show,
            Hide
        }
        #endregion
    }
}
