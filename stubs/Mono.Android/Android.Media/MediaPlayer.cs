// Stand-in for Android's Android.Media.MediaPlayer listener side and Android.Widget.VideoView (Mono.Android): a
// video view "plays" the file it was given — opened and prepared once the view is shown (its surface exists) and
// released when it is hidden, rendering on Start, completed after the file's own length — and calls the app's
// listeners on the UI thread. The player reads the length and picture size from the file; no frames are decoded.
using System;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Media
{
	public enum MediaInfo { Unknown = 1, VideoRenderingStart = 3, BufferingStart = 701, BufferingEnd = 702 }
	public enum MediaError { Unknown = 1, ServerDied = 100 }

	public partial class MediaPlayer : Java.Lang.Object
	{
		public partial interface IOnPreparedListener { void OnPrepared(MediaPlayer mp); }
		public partial interface IOnCompletionListener { void OnCompletion(MediaPlayer mp); }
		public partial interface IOnErrorListener { bool OnError(MediaPlayer mp, [Android.Runtime.GeneratedEnum] MediaError what, int extra); }
		public partial interface IOnInfoListener { bool OnInfo(MediaPlayer mp, [Android.Runtime.GeneratedEnum] MediaInfo what, int extra); }
		public partial interface IOnVideoSizeChangedListener { void OnVideoSizeChanged(MediaPlayer mp, int width, int height); }

		internal IOnInfoListener info;
		internal IOnVideoSizeChangedListener sizeChanged;
		public int VideoWidth { get; internal set; }
		public int VideoHeight { get; internal set; }
		public void SetOnInfoListener(IOnInfoListener listener) { info = listener; }
		public void SetOnVideoSizeChangedListener(IOnVideoSizeChangedListener listener) { sizeChanged = listener; }

		internal int duration;
		static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();

		/// <summary>Prepare: reads the length (ms) and picture size of the video file (fetched first when it is a
		/// URL); false when it can't be read.</summary>
		internal bool Read(string path)
		{
			var extractor = new MediaExtractor();
			var fetched = path.StartsWith("http") ? System.IO.Path.GetTempFileName() : null;
			try {
				if (fetched != null) System.IO.File.WriteAllBytes(fetched, http.GetByteArrayAsync(path).Result);
				extractor.SetDataSource(fetched ?? path);
				for (int i = 0; i < extractor.TrackCount; i++) {
					var format = extractor.GetTrackFormat(i);
					duration = Math.Max(duration, (int)(format.GetLong(MediaFormat.KeyDuration) / 1000));
					if (format.ContainsKey(MediaFormat.KeyWidth)) { VideoWidth = format.GetInteger(MediaFormat.KeyWidth); VideoHeight = format.GetInteger(MediaFormat.KeyHeight); }
				}
				return true;
			} catch (Exception e) when (e is Java.IO.IOException || e is AggregateException) {
				return false;
			} finally {
				extractor.Release();
				if (fetched != null) System.IO.File.Delete(fetched);
			}
		}
	}
}

namespace Android.Widget
{
	using Android.Media;

	public partial class VideoView : SurfaceView
	{
		public VideoView(Context context) : base(context) { }
		public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public VideoView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		MediaPlayer player;
		MediaPlayer.IOnPreparedListener prepared;
		MediaPlayer.IOnCompletionListener completion;
		MediaPlayer.IOnErrorListener error;
		int playId;
		DateTime startedAt;
		int position;
		bool ready, playWhenReady;

		public Android.Net.Uri VideoUri { get; private set; }
		public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener l) { prepared = l; }
		public void SetOnCompletionListener(MediaPlayer.IOnCompletionListener l) { completion = l; }
		public void SetOnErrorListener(MediaPlayer.IOnErrorListener l) { error = l; }
		public void SetOnInfoListener(MediaPlayer.IOnInfoListener l) { if (player != null) player.info = l; pendingInfo = l; }
		MediaPlayer.IOnInfoListener pendingInfo;

		public void SetVideoURI(Android.Net.Uri uri)
		{
			StopPlayback();
			VideoUri = uri;
			Open();
		}

		/// <summary>Shown, the view gets its surface and opens its video; hidden, it loses both (as StopPlayback).</summary>
		public override ViewStates Visibility
		{
			get { return base.Visibility; }
			set { base.Visibility = value; if (value == ViewStates.Visible) Open(); else StopPlayback(); }
		}

		/// <summary>Once the view is shown on a window, the player is made and prepared from the file (in the background,
		/// as prepareAsync).</summary>
		void Open()
		{
			DeviceState.Post(() =>
			{
				if (player != null || VideoUri == null || !(RootView is DecorView)) return;
				for (View v = this; v != null; v = v.Parent as View) if (v.Visibility != ViewStates.Visible) return;
				var p = player = new MediaPlayer { info = pendingInfo };
				var path = VideoUri.ToString();
				if (path.StartsWith("file://")) path = new System.Uri(path).LocalPath;
				System.Threading.Tasks.Task.Run(() => p.Read(path)).ContinueWith(read => DeviceState.Post(() =>
				{
					if (player != p) return;
					if (!read.Result)
					{
						if (error == null || !error.OnError(p, MediaError.Unknown, 0)) completion?.OnCompletion(p);
						return;
					}
					ready = true;
					prepared?.OnPrepared(p);
					if (playWhenReady) Start();
				}));
			});
		}

		public bool IsPlaying { get; private set; }
		public int Duration { get { return ready ? player.duration : -1; } }
		public int CurrentPosition { get { return IsPlaying ? Math.Min(Duration, position + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds) : position; } }
		public bool CanPause() { return true; }
		public bool CanSeekBackward() { return true; }
		public void SeekTo(int msec) { position = Math.Max(0, ready ? Math.Min(Duration, msec) : msec); startedAt = DateTime.UtcNow; }

		public void Start()
		{
			playWhenReady = true;
			if (!ready || IsPlaying) return;
			IsPlaying = true;
			startedAt = DateTime.UtcNow;
			var id = ++playId;
			var p = player;
			DeviceState.Post(() => { if (id == playId) p.info?.OnInfo(p, MediaInfo.VideoRenderingStart, 0); });
			DeviceState.PostDelayed(() =>
			{
				if (id != playId || !IsPlaying) return;
				IsPlaying = playWhenReady = false;
				position = Duration;
				completion?.OnCompletion(p);
			}, Math.Max(1, Duration - position));
		}

		public void Pause()
		{
			playWhenReady = false;
			if (!IsPlaying) return;
			position = CurrentPosition;
			IsPlaying = false;
			playId++;
		}

		public void Resume() { }

		public void StopPlayback()
		{
			IsPlaying = ready = playWhenReady = false;
			playId++;
			player = null;
			position = 0;
		}
	}
}

namespace Android.Views
{
	/// <summary>The base of VideoView: a view that holds a drawing surface.</summary>
	public partial class SurfaceView : View
	{
		public SurfaceView(Context context) : base(context) { }
		public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public SurfaceView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}
}
