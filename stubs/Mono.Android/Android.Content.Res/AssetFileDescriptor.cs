// Stand-in for Android's Android.Content.Res.AssetFileDescriptor (Mono.Android): a stretch of an
// open file (an asset inside the app's package), by its descriptor, start and length.
namespace Android.Content.Res
{
	public partial class AssetFileDescriptor : Java.Lang.Object
	{
		internal AssetFileDescriptor(string path, long startOffset, long length)
		{
			FileDescriptor = new Java.IO.FileDescriptor(path);
			StartOffset = startOffset;
			Length = length;
		}

		public Java.IO.FileDescriptor FileDescriptor { get; private set; }

		public long StartOffset { get; private set; }

		public long Length { get; private set; }
	}
}
