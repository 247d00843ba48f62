// Stand-in for Android's Android.Media.MediaPlayer listener side and Android.Widget.VideoView (Mono.Android): a
// video view "plays" the file it was given — prepared after SetVideoURI, rendering on Start, completed after a
// short play time — and calls the app's listeners on the UI thread. No frames are decoded.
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
	}
}

namespace Android.Widget
{
	using Android.Media;

	public partial class VideoView : SurfaceViewStandIn
	{
		public VideoView(Context context) : base(context) { }
		public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public VideoView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		/// <summary>How long a video plays on this phone before completing, in milliseconds.</summary>
		public const int PlayMillis = 1000;

		MediaPlayer player;
		MediaPlayer.IOnPreparedListener prepared;
		MediaPlayer.IOnCompletionListener completion;
		MediaPlayer.IOnErrorListener error;
		int playId;
		DateTime startedAt;
		int position;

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
			if (uri == null) return;
			var p = new MediaPlayer { info = pendingInfo };
			player = p;
			var path = uri.ToString();
			if (path.StartsWith("file://")) path = new System.Uri(path).LocalPath;
			var exists = System.IO.File.Exists(path) || path.StartsWith("http");
			DeviceState.Post(() =>
			{
				if (player != p) return;
				if (!exists)
				{
					if (error == null || !error.OnError(p, MediaError.Unknown, 0)) completion?.OnCompletion(p);
					return;
				}
				prepared?.OnPrepared(p);
			});
		}

		public bool IsPlaying { get; private set; }
		public int Duration { get { return player == null ? -1 : PlayMillis; } }
		public int CurrentPosition { get { return IsPlaying ? Math.Min(PlayMillis, position + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds) : position; } }
		public bool CanPause() { return true; }
		public bool CanSeekBackward() { return true; }
		public void SeekTo(int msec) { position = Math.Max(0, Math.Min(PlayMillis, msec)); startedAt = DateTime.UtcNow; }

		public void Start()
		{
			if (player == null || IsPlaying) return;
			IsPlaying = true;
			startedAt = DateTime.UtcNow;
			var id = ++playId;
			var p = player;
			DeviceState.Post(() => { if (id == playId) p.info?.OnInfo(p, MediaInfo.VideoRenderingStart, 0); });
			DeviceState.PostDelayed(() =>
			{
				if (id != playId || !IsPlaying) return;
				IsPlaying = false;
				position = PlayMillis;
				completion?.OnCompletion(p);
			}, Math.Max(1, PlayMillis - position));
		}

		public void Pause()
		{
			if (!IsPlaying) return;
			position = CurrentPosition;
			IsPlaying = false;
			playId++;
		}

		public void Resume() { }

		public void StopPlayback()
		{
			IsPlaying = false;
			playId++;
			player = null;
			position = 0;
		}
	}

	/// <summary>The SurfaceView base of VideoView (stand-in).</summary>
	public partial class SurfaceViewStandIn : View
	{
		public SurfaceViewStandIn(Context context) : base(context) { }
		public SurfaceViewStandIn(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public SurfaceViewStandIn(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}
}
