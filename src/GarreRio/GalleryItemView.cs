/*
 * A list cell that shows one gallery item, either a LocalGalleryItem or a remote item, as a photo
 * or as a video with a play button. Setting Item calls UpdateView, which on the UI thread takes
 * the local or remote path, resets visibility through UpdateViewForMediaType and gives the
 * VideoView its URI. Playback starts from the play button or a tap on the photo of a video item.
 * It stops on a touch release, on completion, on OnResume, or when the list recycles the cell
 * through CellDisplayingEnded. The static VideoThatIsPlaying is shared by every instance, and the
 * child views are only found in OnFinishInflate, so that must run before Item is set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Serilog;

using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.ValdaLio.Gallery;
using SelreBex.MiscUtilsXamarin;

using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
	public class GalleryItemView : RelativeLayout, MediaPlayer.IOnVideoSizeChangedListener, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnErrorListener, MediaPlayer.IOnInfoListener, MediaPlayer.IOnCompletionListener
	{
		static readonly string TAG = "GalleryItemView";

		/// <summary>
		/// Gets or sets a value indicating the currently playing video. This value is meant to be used by other <see cref="GalleryItemView"/> 
		/// objects to be able to stop the video in progress.
		/// </summary>
		public static VideoView	VideoThatIsPlaying { get; set; }

		/// <summary>
		/// Gets or sets the photo image view.
		/// </summary>
		/// <value>The photo image view.</value>
		NetworkImageView	PhotoImageView				{ get; set; }

		/// <summary>
		/// Gets of sets the video progress bar.
		/// </summary>
		/// <value>The video progress bar.</value>
		ProgressBar			VideoProgressBar			{ get; set; }

		/// <summary>
		/// Gets or sets the video view.
		/// </summary>
		/// <value>The video view.</value>
		CenterCropVideoView		VideoView					{ get; set; }

		/// <summary>
		/// Assigned only in OnFinishInflate; public so the list adapter can set its visibility
		/// after assigning Item.
		/// </summary>
		public CustomFontTextView GalleryItemLocationTextView   { get; private set; }
		public ImageButton      ActionButton      { get; private set; }

		/// <summary>
		/// Gets or sets the cell's play button.
		/// </summary>
		ImageButton		PlayButton					{ get; set; }

		public Action<GalleryItemView> AboutToPlayAction;

		/// <summary>
		/// Holds a LocalGalleryItem or a RemoteGalleryItem; IsLocal and MediaType cast it back to
		/// pick the code path.
		/// </summary>
		object _Item;


		public GalleryItemView(Context context) : base(context)
		{
			Initialize();
		}

		public GalleryItemView(Context context, Android.Util.IAttributeSet attrs) : base (context, attrs)
		{
			Initialize();
		}

		public GalleryItemView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Every child view and every click, touch and media listener is wired here, so UpdateView
		/// and the playback methods depend on this having run first.
		/// </summary>
		protected override void OnFinishInflate()
		{
			base.OnFinishInflate();

			VideoView              = FindViewById<CenterCropVideoView>      (Resource.Id.view_gallery_item_video);
			PhotoImageView          = FindViewById<NetworkImageView>        (Resource.Id.view_gallery_item_image);
			PlayButton              = FindViewById<ImageButton>             (Resource.Id.view_gallery_item_play_button);
			ActionButton            = FindViewById<ImageButton>             (Resource.Id.view_gallery_item_action_button);
			VideoProgressBar				= FindViewById<ProgressBar>							(Resource.Id.view_gallery_item_video_progress_bar);
			GalleryItemLocationTextView = FindViewById<CustomFontTextView>(Resource.Id.view_gallery_item_location_title);

			PlayButton.Click += (object sender, EventArgs e) => 
			{
				OnGalleryItemPlayButtonClicked();
			};

			ActionButton.Click += (object sender, EventArgs e) => 
			{
				OnGalleryItemActionButtonClicked();
			};

			PhotoImageView.Clickable = true;
			// A tap on the photo starts playback only for video items; for image items the tap
			// does nothing.
			PhotoImageView.Click += (object sender, EventArgs e) => 
			{
				if (MediaType == GalleryMediaType.Video)
				{
					OnGalleryItemPlayButtonClicked();
				}
			};

			VideoView.SetBackgroundColor(Color.Transparent);
			// These three listeners are set on the VideoView; the info and size listeners need the
			// MediaPlayer itself, so they are attached in OnPrepared.
			VideoView.SetOnPreparedListener(this);
			VideoView.SetOnCompletionListener(this);
			VideoView.SetOnErrorListener(this);

			VideoView.Clickable = true;
			VideoView.Touch += OnVideoItemTouched;
		}

		void OnGalleryItemPlayButtonClicked()
		{
			Log.ForContext("TAG", TAG).Debug("OnGalleryItemPlayButtonClicked");
			PlayVideo();
		}

		void OnGalleryItemActionButtonClicked()
		{
			if(IsLocal)
			{
				ApplicationManager.Instance.GalleryViewManager.OnLocalGalleryActionsButtonTapped(_Item as LocalGalleryItem, this);
			}
			else
			{
				ApplicationManager.Instance.GalleryViewManager.OnRemoteGalleryActionsButtonTapped(_Item as RemoteGalleryItem, this);
			}
		}

		public object Item
		{
			get 
			{
				return _Item;
			}
			set
			{
				_Item = value;
				UpdateView();
			}
		}

		/// <summary>
		/// Called when this <see cref="GalleryItemView"/> is touched. This method is specifically used to stop a video from playing
		/// when the view is touched.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void OnVideoItemTouched(object sender, View.TouchEventArgs e)
		{
			VideoView		video		= sender as VideoView;

			// Playback stops only when a finger is lifted during playback; touches on a paused or
			// idle video are ignored.
			if (video.IsPlaying && e.Event.Action == MotionEventActions.Up)
			{
				StopVideo(GalleryViewManager.StopPlayingReason.UserStopped);
			}
		}




		/// <summary>
		/// Async void: the thumbnail is applied after an await, only if the cell still shows the
		/// item.
		/// </summary>
		async void UpdateViewForLocal(LocalGalleryItem localItem)
		{
			// Local items always show the action button; remote items keep whatever visibility the
			// button already had.
			ActionButton.Visibility = ViewStates.Visible;
			UpdateViewForMediaType(localItem.MediaType);

			if (localItem.MediaType == GalleryMediaType.Image)
			{
				// Local images are loaded straight from their file URI instead of through the
				// network image loader.
				PhotoImageView.Image.SetImageURI(Android.Net.Uri.Parse(localItem.Url.AbsoluteUri));
			}
			else
			{
				SetupVideo(localItem.Url);

				// The thumbnail is built from the local file path, not from the URI.
				var bitmap = await GetVideoThumbnail(localItem.Url.LocalPath);
				if (_Item == localItem)
				{
					PhotoImageView.Image.SetImageBitmap(bitmap);
				}
			}
			GalleryItemLocationTextView.Visibility = ViewStates.Gone;
		}

		void UpdateViewForRemote(RemoteGalleryItem remoteItem)
		{
			UpdateViewForMediaType(remoteItem.media.mediaType);

			Uri downloadUrl = ApplicationManager.Instance.GalleryViewManager.GetMediaUrl(remoteItem);
			// The label is hidden first so a recycled cell never keeps the previous item's
			// location. It is shown again only when location sharing is on, the fan gallery theme
			// is active and the item has a non-empty location.
			GalleryItemLocationTextView.Visibility = ViewStates.Gone;

			if (ApplicationManager.Instance.SettingsViewManager.ShareLocation && ApplicationManager.Instance.GalleryViewManager.IsFanGalleryTheme ())
			{
				string geoLocation = remoteItem.geoLocation;
				if (!string.IsNullOrEmpty(geoLocation))
				{
					GalleryItemLocationTextView.Text = geoLocation;
					GalleryItemLocationTextView.Visibility = ViewStates.Visible;
				}
			}

			if (remoteItem.media.mediaType == GalleryMediaType.Image)
			{
				PhotoImageView.Url = downloadUrl.AbsoluteUri;
			}
			else
			{
				SetupVideo(downloadUrl);
				// For videos the photo view shows the item's thumbnail URL while the video URL
				// goes to the VideoView.
				PhotoImageView.Url = remoteItem.media.thumbnailUrl;
			}
		}

		/// <summary>
		/// Resets the cell to its idle state: photo shown, video and progress bar hidden, and the
		/// play button shown only for non-image items. Invisible, not Gone, keeps each view's place
		/// in the layout.
		/// </summary>
		void UpdateViewForMediaType(GalleryMediaType mediaType)
		{
			if (mediaType == GalleryMediaType.Image)
			{
				PlayButton.Visibility = ViewStates.Invisible;
			}
			else
			{
				PlayButton.Visibility = ViewStates.Visible;
			}

			PhotoImageView.Visibility = ViewStates.Visible;
			VideoView.Visibility = ViewStates.Invisible;
			VideoProgressBar.Visibility = ViewStates.Invisible;
		}

		void SetupVideo(Uri url)
		{
			Log.ForContext("TAG", TAG).Debug("Setup video for url {0}", url);
			// Setting the URI starts preparation; OnPrepared fires later, when the media is ready.
			VideoView.SetVideoURI(Android.Net.Uri.Parse(url.AbsoluteUri));
		}

		void TeardownVideo()
		{
			Log.ForContext("TAG", TAG).Debug("Tearing down video");
			VideoView.SetVideoURI(null);
		}

		/// <summary>
		/// Tells the manager whether the item is local, shows the progress bar over the photo and
		/// starts the VideoView. OnPrepared is where the photo and progress bar are hidden.
		/// </summary>
		void PlayVideo()
		{
			Log.ForContext("TAG", TAG).Debug("PlayVideo");
			ApplicationManager.Instance.GalleryViewManager.OnPlay(IsLocal);

			PlayButton.Visibility = ViewStates.Invisible;
			VideoProgressBar.Visibility = ViewStates.Visible;
			PhotoImageView.Visibility = ViewStates.Visible;
			VideoView.Visibility = ViewStates.Visible;
			VideoView.Start();

			// Only records this video for other cells; it does not stop a video playing in another
			// cell.
			VideoThatIsPlaying = VideoView;
		}

		void StopVideo(GalleryViewManager.StopPlayingReason stopPlayingReason)
		{
			Log.ForContext("TAG", TAG).Debug("StopVideo {stopPlayingReason}", stopPlayingReason);

			// The manager is told, and the video rewound to 0, only if playback was running. The
			// visibility reset below always runs, so this can be called on an idle cell.
			if (VideoView.IsPlaying)
			{
				ApplicationManager.Instance.GalleryViewManager.OnStop(stopPlayingReason);

				VideoView.StopPlayback();
				VideoView.SeekTo(0);
			}

			VideoProgressBar.Visibility = ViewStates.Invisible;
			PlayButton.Visibility = ViewStates.Visible;
			PhotoImageView.Visibility = ViewStates.Visible;
			VideoView.Visibility = ViewStates.Invisible;

			// Only this cell's own video is forgotten, so another cell's playing video stays
			// findable.
			if (VideoThatIsPlaying == VideoView)
			{
				VideoThatIsPlaying = null;
			}
		}

		/// <summary>
		/// Saved in OnPause and used by OnResume to seek back to the same point.
		/// </summary>
		int VideoPosition { get; set; }
		public void OnPause()
		{
			if (VideoView != null)
			{
				VideoPosition = VideoView.CurrentPosition;
				VideoView.Pause();
			}
		}

		/// <summary>
		/// Rebuilds the view, seeks to the saved position, then calls StopVideo. The cell therefore
		/// comes back in its stopped state with the play button shown, instead of resuming
		/// playback.
		/// </summary>
		public void OnResume()
		{
			UpdateView();

			if (VideoView != null)
			{
				VideoView.SeekTo(VideoPosition);
				StopVideo(GalleryViewManager.StopPlayingReason.AppPauseResume);
			}
		}

		/// <summary>
		/// Called when the list recycles the cell: playback stops, then the video source is cleared
		/// so the view can take a new item.
		/// </summary>
		public void CellDisplayingEnded()
		{
			StopVideo(GalleryViewManager.StopPlayingReason.ScrolledOutOfView);
			TeardownVideo();
		}








		#region IOnPreparedListener
		public void OnPrepared(MediaPlayer mp)
		{
			Log.ForContext("TAG", TAG).Debug("OnPrepared");
			mp.SetOnInfoListener(this);
			mp.SetOnVideoSizeChangedListener(this);

			// Passes the decoded video size to the crop view; OnVideoSizeChanged repeats this
			// whenever the size changes.
			VideoView.SetVideoDimentions(mp.VideoWidth, mp.VideoHeight);
			// Once prepared, the video layer replaces the photo and the progress bar is hidden.
			PhotoImageView.Visibility = ViewStates.Invisible;
			VideoProgressBar.Visibility = ViewStates.Invisible;
		}
		#endregion

		#region IOnCompletionListener
		public void OnCompletion(MediaPlayer mp)
		{
			Log.ForContext("TAG", TAG).Debug("OnCompletion");
			StopVideo(GalleryViewManager.StopPlayingReason.FinishedPlaying);
		}
		#endregion

		#region IOnInfoListener
		public bool OnInfo(MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra)
		{
			Log.ForContext("TAG", TAG).Debug("OnInfo {what}", what);
			// Returning false marks the info event as not handled; it is only logged.
			return false;
		}
		#endregion

		#region IOnErrorListener
		public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
		{
			Log.ForContext("TAG", TAG).Error("OnError {what}", what);
			// Returning false leaves the error unhandled, so the VideoView's own error handling
			// still runs after the log entry.
			return false;
		}
		#endregion

		#region IOnVideoSizeChangedListener
		public void OnVideoSizeChanged(MediaPlayer mp, int width, int height)
		{
			Log.ForContext("TAG", TAG).Debug("OnVideoSizeChanged w:{width}, h:{height}", width, height);
			VideoView.SetVideoDimentions(width, height);
		}
		#endregion

		/// <summary>
		/// ThumbnailUtils builds the bitmap asynchronously from a file path at full-screen size.
		/// </summary>
		static Task<Bitmap> GetVideoThumbnail(string url)
		{
			return Android.Media.ThumbnailUtils.CreateVideoThumbnailAsync(url, ThumbnailKind.FullScreenKind);
		}

		void UpdateView()
		{
			// The update is marshalled through MiscUtils.RunOnUIThread because it changes child
			// views.
			MiscUtils.RunOnUIThread(()=>
			{
				if (IsLocal)
				{
					UpdateViewForLocal( _Item as LocalGalleryItem);
				}
				else
				{
					UpdateViewForRemote(_Item as RemoteGalleryItem);
				}
			});
		}


		/// <summary>
		/// True only for a LocalGalleryItem; any other value, including null, takes the remote
		/// path.
		/// </summary>
		bool IsLocal
		{
			get
			{
				if (_Item is LocalGalleryItem )
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		GalleryMediaType MediaType
		{
			get
			{
				if (IsLocal)
				{
					return (_Item as LocalGalleryItem).MediaType;
				}
				else
				{
					return (_Item as RemoteGalleryItem).media.mediaType;
				}
			}
		}
	}

}
