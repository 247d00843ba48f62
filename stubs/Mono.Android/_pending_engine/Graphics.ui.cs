// Stand-in for Android.Graphics Canvas, Paint and PaintFlags, which the `engine` branch owns. TEMPORARY: the
// engine branch does not build together with base yet; delete this folder when engine is merged.
namespace Android.Graphics
{
	[System.Flags]
	public enum PaintFlags { AntiAlias = 1, UnderlineText = 8 }

	public partial class Paint : Java.Lang.Object { }

	public partial class Canvas : Java.Lang.Object { }
}
