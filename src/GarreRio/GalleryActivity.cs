/*
 * Shows a paged gallery of themes: a ViewPager of grid fragments with a matching tab button for
 * each page, filtered by whether the launching intent asks for public or local themes. The
 * activity serves as view controller for GalleryViewManager, calling its OnCreate and OnEnter at
 * creation and OnExit at destruction, reporting page changes and back taps, and receiving calls to
 * reload, show HUDs, prompts and overlays. Most share, age and auth calls are forwarded to an
 * AndroidGalleryShareUIBase created in OnCreate. GalleryGridItemView is a grid cell that shows a
 * thumbnail for a local or remote item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Serilog;
using Android.OS;
using SelreBex.DrabetixNCAAFShared;
using Android.Support.V4.View;
using SelreBex.CachedHttpDownloaderXamarin;
using Android.Graphics;
using SelreBex.ValdaLio.Gallery;
using Android.Graphics.Drawables;
using SelreBex.AuthenticationManagerXamarin;
using SelreBex.MiscUtilsXamarin;
using Java.Interop;

namespace SelreBex.GarreRio
{
	[Activity(Theme = "@style/AppTheme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "GalleryActivity")]
    public class GalleryActivity : CameraActivity, IGalleryViewController, IAgeVerificationView, IGalleryWebServiceBaseViewController
    {
		/// <summary>
		/// Attached as the TAG property of each log entry through Log.ForContext.
		/// </summary>
		private readonly static string TAG = "GalleryActivity"; // Used for logging

		/// <summary>
		/// Intent extra read in InitView: true, also the default when the extra is missing, keeps
		/// only non-local themes, while false keeps only local ones.
		/// </summary>
		public static string ShowPublicGalleryKey = "ShowPublicGallery";

		LinearLayout _ThemesContainer;
		RelativeLayout _GalleryTitleContainer;
		ViewPager _Pager;

		public GalleryActivity ()
		{
		}

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without an initialized manager the activity finishes and returns before setting its
            // layout, so the gallery manager is never entered.
            if (!ApplicationManager.Instance.IsInitialized)
            {
                FinishInternalActivity();
                return;
            }
            SetContentView(Resource.Layout.Gallery);

            this.CurrentGalleryIndex = 0;
            // Created before OnEnter hands this activity to the manager as controller, because
            // most controller methods forward to it.
            this.ShareUIBase = new AndroidGalleryShareUIBase(this);
            ApplicationManagerAndroid.Instance.GalleryViewManager.OnCreate();

            // InitView must run before OnEnter so that Pages, the tab buttons and the pager exist
            // once the manager holds this controller.
            this.InitView();
            ApplicationManagerAndroid.Instance.GalleryViewManager.OnEnter(this, this);
        }

        protected override void OnStart()
        {
            base.OnStart(); 

            // For a non-zero index, SetCurrentItem raises PageSelected, whose handler underlines
            // the tab and notifies the manager. Moving to the page the pager is already on raises
            // nothing, so index 0 underlines its tab directly.
            if(this.CurrentGalleryIndex > 0)
                _Pager.SetCurrentItem(this.CurrentGalleryIndex, false);
            else
                this.UpdateSelectedPageButton(this.CurrentGalleryIndex);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Dismisses any HUD still shown by this activity before the manager is told the
            // gallery was left.
            AndHUD.Shared.Dismiss();
            ApplicationManagerAndroid.Instance.GalleryViewManager.OnExit();
        }

        public override void OnBackPressed ()
        {
            // Back handling is layered: an open actions overlay closes first, then a fan list
            // fragment on top of the back stack, and only with neither does the manager decide. A
            // top back stack entry with another name makes back do nothing.
            if (this.ActionsView != null)
            {
                this.HideGalleryActions();
            }
            else if (FragmentManager.BackStackEntryCount > 0)
            {
                var topEntryIndex = FragmentManager.BackStackEntryCount - 1;
                var backStackEntry = FragmentManager.GetBackStackEntryAt(topEntryIndex);
                if (backStackEntry.Name.Equals(GalleryListViewFragment.TAG))
                {
                    FragmentManager.PopBackStack();
                    // Popping the list fragment restores the tab bar and title bar that
                    // ShowFanListGallery hid.
                    this.UpdateViewForFanGalleryListView(false);
                }
            }
            else
            {
                ApplicationManagerAndroid.Instance.GalleryViewManager.OnBackButtonTapped();
            }
        }

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// Only the share activity's result is handled; any other result is ignored.
			if (requestCode == AndroidGalleryShareUIBase.ShareRequestCode)
				this.ShareUIBase.OnShareActivityResult(resultCode, data, true);
		}

		void InitView ()
		{
			FindViewById<Button>(Resource.Id.gallery_title_back_button).Click += delegate {
                ApplicationManagerAndroid.Instance.GalleryViewManager.OnBackButtonTapped();
			};
            // Theme names follow the enumeration order of the manager's theme dictionary keys, and
            // that order fixes tab and page positions.
            Pages = ApplicationManagerAndroid.Instance.GalleryViewManager.GalleryThemes.Keys.ToArray();
            var pagesToBeDisplayed = new List<string> ();
            foreach (var pageName in Pages) {
                // For example, themes A (local) and B (remote) become [B] without the extra and
                // [A] when it is false.
                if (this.Intent.GetBooleanExtra (ShowPublicGalleryKey, true)) {
                    if (!ApplicationManagerAndroid.Instance.GalleryViewManager.IsLocalGalleryTheme (pageName)) {
                        pagesToBeDisplayed.Add (pageName);
                    }
                } else {
                    if (ApplicationManagerAndroid.Instance.GalleryViewManager.IsLocalGalleryTheme (pageName)) {
                        pagesToBeDisplayed.Add (pageName);
                    }
                }
            }
            Pages = pagesToBeDisplayed.ToArray ();
			PageButtons = new List<CustomFontButtonView> ();
			_ThemesContainer = FindViewById<LinearLayout>(Resource.Id.gallery_themes_container);
            _GalleryTitleContainer = FindViewById<RelativeLayout> (Resource.Id.gallery_title_container);
            _Pager = FindViewById<ViewPager>(Resource.Id.gallery_pager);
			// Swipes and tab clicks both end here. The managed and Java collectors are requested
			// only after the awaited theme change completes.
			_Pager.PageSelected += async (sender, e) => {
				Log.ForContext("TAG", TAG).Debug("{button} PageSelected", e.Position.ToString());
				await OnCurrentItemIndexChanged(e.Position);
                GC.Collect();
                Java.Lang.JavaSystem.Gc();
			};
			GalleryViewPagerAdaptor adapter = new GalleryViewPagerAdaptor (FragmentManager);
			// GetDimension returns pixels while the TextSize setter takes scaled units, so
			// dividing by density converts back; a 36 px dimension at density 3.0 gives 12.
			var textSize = this.Resources.GetDimension(Resource.Dimension.gallery_pages_text_size) / this.Resources.DisplayMetrics.Density;
			foreach (var pageName in Pages) {
				var button = new CustomFontButtonView (this) {
					Text = pageName,
					TextSize = textSize,
					Background = null,
					Gravity = GravityFlags.Center,
				};
				button.SetSingleLine (true);
				button.SetFont ("DrabetixProBoldCnd.otf");
				button.SetTextColor (Color.White);
				// The tapped button is found by identity in PageButtons. Its index equals the
				// pager page because buttons and fragments are added in the same loop order.
				button.Click += (sender, e) => {
					Log.ForContext("TAG", TAG).Debug("{button} clicked", pageName);
                    for (int i = 0; i < this.PageButtons.Count; i++)
                    {
						if (sender.Equals(this.PageButtons[i]))
                        {
							_Pager.SetCurrentItem (i, true);
                        }
                    }
				};
				// Zero width with weight 1 makes every tab take an equal share of the bar; four
				// tabs each get a quarter.
				_ThemesContainer.AddView (button, new LinearLayout.LayoutParams (0, ViewGroup.LayoutParams.MatchParent, 1f));
                PageButtons.Add(button);
                bool isLocalGallery = ApplicationManagerAndroid.Instance.GalleryViewManager.IsLocalGalleryTheme(pageName);
				// Each page gets its theme's local flag and a factory that inflates the grid
				// layout without attaching it, leaving attachment to the caller.
				adapter.AddFragmentView((inflater, container, savedInstanceState) => {
					return inflater.Inflate (Resource.Layout.GalleryGridView, container, false);
				}, isLocalGallery, pageName);
			}
			_Pager.Adapter = adapter;
		}

		/// <summary>
		/// Exactly one tab ends up underlined: every flag is cleared, then the one at index is set,
		/// so index must be a valid button position.
		/// </summary>
		void UpdateSelectedPageButton(int index)
		{
			foreach (var button in this.PageButtons) {
				button.PaintFlags &= ~PaintFlags.UnderlineText;
			}
			this.PageButtons [index].PaintFlags |= PaintFlags.UnderlineText;	
		}

		public string[] Pages { get; set; }
		List<CustomFontButtonView> PageButtons { get; set; }

		bool IsFirstLayoutSubViews { get; set; }

		/// <summary>
		/// The manager's theme change starts before the video is stopped and the tab is underlined,
		/// so that work runs meanwhile. Awaiting it at the end lets a failure surface in the
		/// PageSelected handler.
		/// </summary>
		async Task OnCurrentItemIndexChanged (int index)
		{
			this.CurrentGalleryIndex = index;
			this.CurrentGalleryThemeName = this.Pages[index];
			var themeChangedTask = ApplicationManagerAndroid.Instance.GalleryViewManager.OnGalleryThemeChanged (this.CurrentGalleryThemeName);

			//Hide the video player because we will reload the view again
			if (GalleryItemView.VideoThatIsPlaying != null)
			{
				GalleryItemView.VideoThatIsPlaying.StopPlayback();
			}

			this.UpdateSelectedPageButton(index);
			await themeChangedTask;
		}

        public void UpdateViewForFanGalleryListView(bool isFanGallery)
        {
            if (isFanGallery)
            {
                _ThemesContainer.Visibility = ViewStates.Gone;
                _GalleryTitleContainer.Visibility = ViewStates.Gone;
            }
            else
            {
                _ThemesContainer.Visibility = ViewStates.Visible;
                _GalleryTitleContainer.Visibility = ViewStates.Visible;
            }
        }

        [Export ("Dismiss")]
		public void Dismiss ()
		{
            FinishInternalActivity();
		}

		#region IGalleryViewController implementation

		/// <summary>
		/// Reloads only the fragment at the pager's current position, fetched back from the adapter
		/// by that index.
		/// </summary>
		public void Reload (bool isLocalGallery)
		{
			var adapter = _Pager.Adapter as GalleryViewPagerAdaptor;
			var fragment = adapter.GetItem(this._Pager.CurrentItem) as GalleryViewPagerFragment;
			fragment.Reload ();
		}

		public void ShowLoadingHUD ()
		{
			// Any earlier HUD, such as a progress one, is dismissed before the refresh HUD is
			// shown, and HideLoadingHUD is handed to it as a callback.
			AndHUD.Shared.Dismiss();
            AndHUD.Shared.Show(this, MiscUtils.Localized("Refreshing...", "refresing", null), -1, MaskType.Black, null, null, true, this.HideLoadingHUD);
		}

		public void UpdateDownloadingProgress (int progress)
		{
            // The value is shown both as text and as the HUD's progress, so 42 appears as "42%".
            AndHUD.Shared.Show(this, string.Format("{0}%", progress), progress, MaskType.Black, null, null, true, null);
		}

		public void HideLoadingHUD ()
		{
			AndHUD.Shared.Dismiss();
		}
		#endregion

		#region IGalleryWebServiceBaseViewController implementation

        public void ShowLocalGalleryActions(LocalGalleryItem galleryItem, object itemView)
        {
            this.ShowGalleryActions(true, galleryItem, itemView);
        }

        public void ShowRemoteGalleryActions(RemoteGalleryItem galleryItem, object itemView)
        {
            this.ShowGalleryActions(false, galleryItem, itemView);
        }

		#endregion

		#region IGalleryViewController implementation
        public void ShowNativeShareView(object sender, object galleryItem)
        {
            // Anything that is not a LocalGalleryItem is treated as remote. Local items share
            // their file path, and remote items share the share URL from their media data.
            bool isLocal = galleryItem is LocalGalleryItem;
            GalleryMediaType mediaType;
            string shareUrl;
            if (isLocal)
            {
                var item = galleryItem as LocalGalleryItem;
                mediaType = item.MediaType;
                shareUrl = item.Url.LocalPath;
            }
            else
            {
                var item = galleryItem as RemoteGalleryItem;
                mediaType = item.media.mediaType;
                shareUrl = item.media.shareUrl;
            }
            ShareUIBase.ShowNativeShareView(isLocal, mediaType, shareUrl);
        }

        public void ShowShareRemotelyPrompt(string title, string message, Action<ShareRemotelyResult> result)
        {
            // The background image stays visible while the prompt is open; the last callback is
            // handed to ShareUIBase to hide it again.
            var gallerySharePublicBackgroundImage = FindViewById<ImageView>(Resource.Id.gallery_share_public_background);
            gallerySharePublicBackgroundImage.Visibility = ViewStates.Visible;
            ShareUIBase.ShowShareRemotelyPrompt(title, message, result, 
                () => gallerySharePublicBackgroundImage.Visibility = ViewStates.Gone);
        }

        public void ShowDeletePrompt(string title, string message, Action<bool> result)
        {
            ShareUIBase.ShowDeletePrompt(title, message, result);
        }

        public void PromptUserForAge (string message, Action<DateTime> result)
        {
            ShareUIBase.PromptUserForAge(message, result );
        }

        public void ShowMinimumAgeErrorMessage (string title, string message)
        {
            ShareUIBase.ShowMinimumAgeErrorMessage (title, message);
        }

        public void ShowProgressOverlay(string message)
        {
            ShareUIBase.ShowProgressOverlay (message);
        }

        public void HideProgressOverlay()
        {
            ShareUIBase.HideProgressOverlay();
        }

        public void ShowToastOverlay (string message)
        {
            ShareUIBase.ShowToastOverlay (message);
        }

        public void ShowPublicShareSuccessOverlay (string message)
        {
            ShareUIBase.ShowPublicShareSuccessOverlay (message);
        }

        public void ShowAuthUI (object ui)
        {
            ShareUIBase.ShowAuthUI (ui);
        }

        public void HideAuthUI()
        {
            ShareUIBase.HideAuthUI ();
        }

        public void UploadStarted()
        {
            // Keeps the screen awake while an upload runs, and UploadFinished releases it, so the
            // two calls must come in pairs.
            this.KeepScreenOn();
            ShareUIBase.UploadStarted ();
        }

        public void UploadFinished()
        {
            this.ReleaseScreenOn();
            ShareUIBase.UploadFinished ();
        }

        public void ShowFlagPrompt (string title, string message, Action<bool> result)
        {
            // Yes reports true and No reports false; closing the dialog any other way reports
            // nothing.
            new AlertDialog.Builder(this)
                        .SetTitle(title)
                        .SetMessage(message)
                        .SetPositiveButton(MiscUtils.Localized("Yes", "yes", null), (s, e) => result(true))
                        .SetNegativeButton(MiscUtils.Localized("No", "no", null), (s, e) => result(false))
                        .Show();
        }

		public void PlayVideo (Uri url, object galleryItem)
		{
		}

        public void ShowCalibrationView ()
        {
            // Closes any actions overlay, opens calibration, then finishes this activity.
            this.HideGalleryActions();
            this.StartInternalActivity(typeof(CalibrationActivity));
            Dismiss ();
        }

        public void ShowMainView ()
        {
            this.HideGalleryActions();
            Dismiss ();
        }

		public void HideGalleryActions()
		{
			// The null check makes repeated calls harmless. Clearing ActionsView is how
			// OnBackPressed knows that the overlay is gone.
			if (this.ActionsView != null)
			{
				this.ActionsView.RemoveFromSuperview();
				this.ActionsView = null;
			}   
		}

        public void ShowFanListGallery (int index)
        {
            // Hides the tabs and title bar while the list fragment is shown; OnBackPressed shows
            // them again when it pops the fragment.
            this.UpdateViewForFanGalleryListView (true);

			GC.Collect ();
			Java.Lang.JavaSystem.Gc();

			var fragment = new GalleryListViewFragment((inflater, container, savedInstanceState) => {
				return inflater.Inflate (Resource.Layout.GalleryList, container, false);
			}, GalleryViewManager.GalleryTheme.FanGallery.Value());

			// The same tag serves as fragment tag and as back stack name, which is the name
			// OnBackPressed compares against.
			FragmentManager.BeginTransaction ()
				.Add(Resource.Id.gallery_fragment_container, fragment, GalleryListViewFragment.TAG)
				.AddToBackStack(GalleryListViewFragment.TAG)
				.Commit ();
			// Commit only schedules the transaction, so ItemPosition is set before the fragment's
			// lifecycle runs.
			fragment.ItemPosition = index;
        }

		void IGalleryWebServiceBaseViewController.EnableLocationManager (Action<Dictionary<string, string>> updateAction)
		{
			this.ShareUIBase.EnableLocationManager (updateAction);
		}

		void IGalleryWebServiceBaseViewController.DisableLocationManager()
		{
			this.ShareUIBase.DisableLocationManager ();
		}
        #endregion


        public void ShowTutorialOverlay()
        {
        }
        #region Private methods
        private void ShowGalleryActions(bool isLocal, object galleryItem, object itemView)
        {
            // Each call inflates a new overlay without a parent and adds it to the root layout.
            // The view is kept only when the inflated root is a GalleryActionsView.
            this.GalleryRootView = (RelativeLayout)FindViewById(Resource.Id.gallery_root_view);
            LayoutInflater inflater = (LayoutInflater)GetSystemService (Application.LayoutInflaterService);
            this.ActionsView = inflater.Inflate(Resource.Layout.GalleryActionsView, null) as GalleryActionsView;
            if (this.ActionsView != null)
            {
                this.ActionsView.InitView(isLocal, galleryItem, itemView as GalleryItemView);
                this.GalleryRootView.AddView(this.ActionsView);
            }
        }
        #endregion Private methods

        #region Private properties

        AndroidGalleryShareUIBase ShareUIBase { get; set; }
        /// <summary>
        /// Non-null exactly while an actions overlay is attached; OnBackPressed and
        /// HideGalleryActions test it.
        /// </summary>
        GalleryActionsView ActionsView { get; set; }
        RelativeLayout GalleryRootView { get; set; }

        /// <summary>
        /// Page index last reported by the pager, which OnStart uses to restore the selection.
        /// </summary>
        int CurrentGalleryIndex {get;set;}
        #endregion Private properties


        public string CurrentGalleryThemeName { get; private set; }
	}

	/// <summary>
	/// Grid cell that shows one gallery item's thumbnail, where the item is either a
	/// LocalGalleryItem or a RemoteGalleryItem.
	/// </summary>
	public class GalleryGridItemView : RelativeLayout
	{
		public GalleryGridItemView(Context context) :base(context)
		{
			Initialize ();
		}

		public GalleryGridItemView(Context context, Android.Util.IAttributeSet attrs): base(context, attrs)
		{
			Initialize ();
		}

		public GalleryGridItemView(Context context, Android.Util.IAttributeSet attrs, int defStyle): base(context, attrs, defStyle)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		protected override void OnFinishInflate ()
		{
			base.OnFinishInflate ();

            // PhotoImageView exists only after inflation finishes, so Item must not be assigned
            // before this runs.
            PhotoImageView = (NetworkImageView)FindViewById(Resource.Id.gallery_item_image);
		}

		object _Item;
		public object Item
		{
			get { return this._Item; }
			set { 
				// Assigning the same object again does nothing, so a rebound cell neither reloads
				// nor restarts thumbnail decoding.
				if(this._Item == value)
					return;

				this._Item = value;
				// IsLocal reads the new value's type, so anything that is not a LocalGalleryItem
				// takes the remote path.
				if(this.IsLocal)
				{
					this.UpdateViewForLocal(_Item as LocalGalleryItem);
				}
				else
				{
                    this.UpdateViewForRemote(_Item as RemoteGalleryItem);
				}
			}
		}

		NetworkImageView PhotoImageView { get; set; }

		/// <summary>
		/// async void: the thumbnail is set once decoding finishes, unless the cell was given
		/// another item meanwhile.
		/// </summary>
		async void UpdateViewForLocal(LocalGalleryItem localItem)
		{
			if (localItem.MediaType == GalleryMediaType.Photo)
			{
                // Photos load straight from their URI; only videos need a decoded frame.
                PhotoImageView.Image.SetImageURI(Android.Net.Uri.Parse(localItem.Url.AbsoluteUri));
			}
			else
			{
                var bitmap = await GalleryGridItemView.GetVideoThumbnail(localItem.Url.LocalPath);
                // If the cell received another item during decoding, the stale bitmap is dropped.
                if (_Item == localItem)
                    PhotoImageView.Image.SetImageBitmap(bitmap);
			}
		}

        private void UpdateViewForRemote(RemoteGalleryItem remoteItem)
		{
            // Photos use the URL resolved by the manager, while videos use the thumbnail URL
            // carried in the item's media.
            var mediaUrl = ApplicationManager.Instance.GalleryViewManager.GetMediaUrl(remoteItem);
            if (remoteItem.media.mediaType == GalleryMediaType.Photo)
			{
				PhotoImageView.Url = mediaUrl.AbsoluteUri;
			}
			else
			{
				PhotoImageView.Url = remoteItem.media.thumbnailUrl;
			}
		}

		private static Task<Bitmap> GetVideoThumbnail (string url) 
		{
			// Decodes a full-screen-sized frame from the video file at the given path, returned as
			// a task.
			return Android.Media.ThumbnailUtils.CreateVideoThumbnailAsync (url, Android.Provider.ThumbnailKind.FullScreenKind);
		}

		bool IsLocal
		{
			get { return (this._Item is LocalGalleryItem);}
		}

		GalleryMediaType MediaType
		{
			// Reads the media type from whichever item type is held, using the same
			// local-or-remote split as Item.
			get { return IsLocal ? (_Item as LocalGalleryItem).MediaType : (_Item as RemoteGalleryItem).media.mediaType; }
		}

	}
}
