// Stand-in for Android's Android.Content.Res.Resources, Configuration and AssetManager: the
// screen metrics and locale, ids and string values through the resource table (ResourceTable), and
// the app's Assets/ folder (env ANDROID_ASSETS_DIR).
using System;
using System.IO;
using System.Linq;

namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		static readonly Lazy<Resources> _System = new Lazy<Resources>(() => new Resources());

		public static Resources System
		{
			get { return _System.Value; }
		}

		readonly Android.Util.DisplayMetrics _DisplayMetrics = new Android.Util.DisplayMetrics();
		readonly Configuration _Configuration = new Configuration();

		public virtual Android.Util.DisplayMetrics DisplayMetrics
		{
			get { return _DisplayMetrics; }
		}

		public virtual Configuration Configuration
		{
			get { return _Configuration; }
		}

		/// <summary>The id of the named resource of the given type ("string", "drawable"...), or 0.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			return ResourceTable.GetId(defType, name);
		}

		public string GetString(int id)
		{
			var value = ResourceTable.GetTypeName(id) == "string" ? ResourceTable.GetValue(id) : null;
			if (value == null)
				throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			return value;
		}

		public string GetString(int id, params Java.Lang.Object[] formatArgs)
		{
			var format = GetString(id);
			return Java.Lang.JavaFormat.Format(format, formatArgs);
		}

		public partial class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message)
				: base(message)
			{
			}
		}
	}

	public partial class Configuration : Java.Lang.Object
	{
		/// <summary>The device's locale: env ANDROID_LOCALE (e.g. "en_US"), else en_US.</summary>
		public Java.Util.Locale Locale { get; set; } = ReadLocale();

		static Java.Util.Locale ReadLocale()
		{
			var value = global::System.Environment.GetEnvironmentVariable("ANDROID_LOCALE");
			if (string.IsNullOrEmpty(value))
				return Java.Util.Locale.Us;
			var parts = value.Replace('-', '_').Split('_');
			return new Java.Util.Locale(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
		}
	}

	public partial class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		/// <summary>The app's assets: env ANDROID_ASSETS_DIR, else Assets/ in the app's base directory.</summary>
		public static string AssetsDir
		{
			get { return Android.StandIn.DeviceState.InAppFolder("ANDROID_ASSETS_DIR", "Assets"); }
		}

		static string Resolve(string path)
		{
			return Path.Combine(AssetsDir, (path ?? string.Empty).TrimStart('/'));
		}

		public Stream Open(string fileName)
		{
			var path = Resolve(fileName);
			if (!File.Exists(path))
				throw new Java.IO.FileNotFoundException(fileName);
			return File.OpenRead(path);
		}

		/// <summary>The names of the files and folders in an asset folder (empty if there is none).</summary>
		public string[] List(string path)
		{
			var dir = Resolve(path);
			if (!Directory.Exists(dir))
				return new string[0];
			return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}
	}
}
