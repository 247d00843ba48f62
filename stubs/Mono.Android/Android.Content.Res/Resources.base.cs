// Stand-in for Android's Android.Content.Res.Resources, Configuration and AssetManager: the
// screen metrics and locale, ids from the app's generated Resource class, string values from its
// values/strings.xml, and the app's Assets/ folder (env ANDROID_ASSETS_DIR).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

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
		Dictionary<string, string> _Strings;

		public virtual Android.Util.DisplayMetrics DisplayMetrics
		{
			get { return _DisplayMetrics; }
		}

		public virtual Configuration Configuration
		{
			get { return _Configuration; }
		}

		/// <summary>The app's generated Resource class: a type named Resource with a nested String or Id class.</summary>
		static Type FindResourceClass()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (assembly.IsDynamic)
					continue;
				Type[] types;
				try {
					types = assembly.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (var type in types) {
					if (type.Name == "Resource" && type.Namespace != null && !type.Namespace.StartsWith("Android", StringComparison.Ordinal)
						&& type.GetNestedTypes().Any(n => n.Name == "String" || n.Name == "Id" || n.Name == "Layout"))
						return type;
				}
			}
			return null;
		}

		static FieldInfo FindField(string defType, Func<FieldInfo, bool> match)
		{
			var resource = FindResourceClass();
			if (resource == null)
				return null;
			foreach (var nested in resource.GetNestedTypes()) {
				if (defType != null && !string.Equals(nested.Name, defType, StringComparison.OrdinalIgnoreCase))
					continue;
				var field = nested.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && match(f));
				if (field != null)
					return field;
			}
			return null;
		}

		/// <summary>The id of the named resource of the given type ("string", "drawable"...), or 0.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			var field = FindField(defType, f => f.Name == name);
			return field == null ? 0 : (int)field.GetValue(null);
		}

		/// <summary>The name of a resource id, e.g. "AppName", or null.</summary>
		public string GetResourceEntryName(int id)
		{
			var field = FindField(null, f => (int)f.GetValue(null) == id);
			if (field == null)
				throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));
			return field.Name;
		}

		/// <summary>The app's resource folder: env ANDROID_RES_DIR, else Resources/ in the app's base directory.</summary>
		public static string ResourceDir
		{
			get { return Android.StandIn.DeviceState.InAppFolder("ANDROID_RES_DIR", "Resources"); }
		}

		Dictionary<string, string> Strings()
		{
			lock (_DisplayMetrics) {
				if (_Strings == null) {
					_Strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					var values = Path.Combine(ResourceDir, "values");
					if (Directory.Exists(values)) {
						foreach (var file in Directory.GetFiles(values, "*.xml")) {
							foreach (var element in XDocument.Load(file).Root.Elements("string"))
								_Strings[(string)element.Attribute("name")] = ResourceTable.UnescapeString(element.Value);
						}
					}
				}
				return _Strings;
			}
		}

		public string GetString(int id)
		{
			var name = GetResourceEntryName(id);
			string value;
			if (!Strings().TryGetValue(name, out value))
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
