using System;
using System.IO;

namespace GarreRio.Tests
{
	/// <summary>Fresh places under the temp folder.</summary>
	static class Temp
	{
		/// <summary>A new empty folder, named after kind.</summary>
		public static string Folder(string kind)
		{
			var dir = Path.Combine(Path.GetTempPath(), "garrerio-tests", kind + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>A new file holding the smallest JPEG (start and end markers), as a camera capture.</summary>
		public static string Jpeg()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
			File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
			return path;
		}
	}
}
