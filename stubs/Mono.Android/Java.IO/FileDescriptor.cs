// Stand-in for Android's Java.IO.FileDescriptor (Mono.Android): an open file, here by its path.
namespace Java.IO
{
	public sealed partial class FileDescriptor : Java.Lang.Object
	{
		internal FileDescriptor(string path)
		{
			Path = path;
		}

		/// <summary>The file the descriptor is open on.</summary>
		internal string Path { get; private set; }
	}
}
