// Stand-in for Android's Android.Views.IWindowManager and Display: the phone's one screen
// (its size from DisplayMetrics), held in portrait.
namespace Android.Views
{
	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}

	public partial interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	public partial class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation { get; set; }

		Android.Util.DisplayMetrics Metrics
		{
			get { return Android.Content.Res.Resources.System.DisplayMetrics; }
		}

		bool Landscape
		{
			get { return Rotation == SurfaceOrientation.Rotation90 || Rotation == SurfaceOrientation.Rotation270; }
		}

		/// <summary>The full screen size in pixels, as the current rotation shows it.</summary>
		public void GetRealSize(Android.Graphics.Point outSize)
		{
			outSize.X = Landscape ? Metrics.HeightPixels : Metrics.WidthPixels;
			outSize.Y = Landscape ? Metrics.WidthPixels : Metrics.HeightPixels;
		}

		public void GetSize(Android.Graphics.Point outSize)
		{
			// This stub gives the full screen, as GetRealSize does, unlike Android, whose GetSize
			// leaves out system decorations such as the navigation bar.
			GetRealSize(outSize);
		}

		public int Width
		{
			get { return Landscape ? Metrics.HeightPixels : Metrics.WidthPixels; }
		}

		public int Height
		{
			get { return Landscape ? Metrics.WidthPixels : Metrics.HeightPixels; }
		}
	}

	sealed partial class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();

		readonly Display _Display = new Display();

		public Display DefaultDisplay
		{
			get { return _Display; }
		}
	}
}
