// Stand-in for Android's Android.Views window manager, display and surfaces (Mono.Android): the
// phone's one display, held upright (portrait, rotation 0).
namespace Android.Views
{
	public enum SurfaceOrientation
	{
		Rotation0 = 0,
	}

	public partial interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	/// <summary>The window service Context.GetSystemService(Context.WindowService) gives.</summary>
	public partial class WindowManager : Java.Lang.Object, IWindowManager
	{
		public static readonly WindowManager Instance = new WindowManager();

		readonly Display _Display = new Display();

		public Display DefaultDisplay
		{
			get { return _Display; }
		}
	}

	public partial class Display : Java.Lang.Object
	{
		/// <summary>How far the screen is turned from its natural (portrait) orientation.</summary>
		public SurfaceOrientation Rotation { get; } = SurfaceOrientation.Rotation0;
	}

	/// <summary>Something that holds a drawing surface (a SurfaceView's holder).</summary>
	public partial interface ISurfaceHolder : Android.Runtime.IJavaObject
	{
	}

	/// <summary>A drawing surface; the media stand-ins take none (null) for a codec's output.</summary>
	public partial class Surface : Java.Lang.Object
	{
	}
}
