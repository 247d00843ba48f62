// Stand-in for Android's Java.IO.File (java.io.File): a path on the device's file system.
namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		readonly string _Path;

		public File(string path)
		{
			_Path = path;
		}

		public File(File parent, string child)
		{
			_Path = System.IO.Path.Combine(parent.Path, child);
		}

		public File(string parent, string child)
		{
			_Path = System.IO.Path.Combine(parent, child);
		}

		public string Path
		{
			get { return _Path; }
		}

		public string AbsolutePath
		{
			get { return System.IO.Path.GetFullPath(_Path); }
		}

		public string Name
		{
			get { return System.IO.Path.GetFileName(_Path); }
		}

		public bool Exists()
		{
			return System.IO.File.Exists(_Path) || System.IO.Directory.Exists(_Path);
		}

		public bool Delete()
		{
			if (System.IO.File.Exists(_Path)) {
				System.IO.File.Delete(_Path);
				return true;
			}
			if (System.IO.Directory.Exists(_Path)) {
				// A non-empty directory makes Directory.Delete throw IOException here, where
				// java.io.File.delete returns false.
				System.IO.Directory.Delete(_Path);
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return _Path;
		}
	}
}

namespace Java.IO
{
	/// <summary>Stand-in for java.io.IOException; a System.IO.IOException, as Xamarin maps it.</summary>
	public partial class IOException : System.IO.IOException
	{
		public IOException(string message)
			: base(message)
		{
		}
	}

	/// <summary>Stand-in for java.io.FileNotFoundException, thrown by AssetManager.Open.</summary>
	public partial class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message)
			: base(message)
		{
		}
	}
}
