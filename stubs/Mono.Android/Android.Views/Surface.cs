// Stand-in for Android's Android.Views surfaces (Mono.Android): a surface holder and a surface.
namespace Android.Views
{
	/// <summary>Something that holds a drawing surface (a SurfaceView's holder).</summary>
	public partial interface ISurfaceHolder : Android.Runtime.IJavaObject
	{
	}

	/// <summary>A drawing surface; the media stand-ins take none (null) for a codec's output.</summary>
	public partial class Surface : Java.Lang.Object
	{
	}
}
