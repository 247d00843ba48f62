// Stand-in for Android's Android.Graphics.BitmapFactory.DecodeResource (Mono.Android): decodes the drawable file
// behind a resource id. The placeholder drawables have one density, so InScaled changes nothing.
namespace Android.Graphics
{
	public partial class BitmapFactory
	{
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
		{
			return DecodeResource(res, id, null);
		}

		/// <summary>Null when no file is behind the id or it is no picture (e.g. an XML drawable).</summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
		{
			var file = Android.Content.Res.ResourceTable.FindFile(id);
			return file == null ? null : DecodeFile(file, opts);
		}
	}
}
