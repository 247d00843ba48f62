// Stand-in support (not an Android API): the app's compiled resources as the phone would hold them — resource
// ids and names (from the id→name map the build writes next to the app, else from the app's `Resource` class),
// layout files and values (strings, colours, dimensions) copied to the app's output folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
	public static partial class ResourceTable
	{
		public const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly object sync = new object();
		static bool loaded;
		static readonly Dictionary<int, KeyValuePair<string, string>> byId = new Dictionary<int, KeyValuePair<string, string>>();
		static readonly Dictionary<string, int> byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static string resDir;

		static string Key(string type, string name) { return type + "/" + name; }

		static void Add(string type, string name, int id)
		{
			if (type == "styleable") return;
			byId[id] = new KeyValuePair<string, string>(type, name);
			byName[Key(type, name)] = id;
		}

		public static void EnsureLoaded()
		{
			lock (sync)
			{
				if (loaded) return;
				loaded = true;
				var asm = Android.StandIn.DeviceState.AppAssembly;
				var dir = Android.StandIn.DeviceState.AppDirectory ?? (asm != null ? Path.GetDirectoryName(asm.Location) : AppContext.BaseDirectory);
				var env = Environment.GetEnvironmentVariable("ANDROID_RES_DIR");
				resDir = !string.IsNullOrEmpty(env) && Directory.Exists(env) ? env : FindResDir(dir) ?? FindResDir(AppContext.BaseDirectory);
				LoadFromResourceClass(asm);
				if (resDir != null) LoadJsonMap(Path.Combine(resDir, "resource-ids.json"));
				LoadMapFiles(dir);
				if (resDir != null) LoadValues(Path.Combine(resDir, "values"));
			}
		}

		static void LoadFromResourceClass(Assembly asm)
		{
			var asms = asm != null ? new[] { asm } : AppDomain.CurrentDomain.GetAssemblies();
			foreach (var a in asms)
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types.Where(t => t.Name == "Resource" && t.IsClass && t.GetNestedType("Id") != null))
				{
					foreach (var nested in t.GetNestedTypes())
					{
						var type = TypeName(nested.Name);
						foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
						{
							if (f.FieldType == typeof(int)) { if (type != "styleable") Add(type, f.Name, (int)f.GetValue(null)); }
						}
					}
				}
			}
		}

		static string TypeName(string nested)
		{
			switch (nested)
			{
				case "Attribute": return "attr";
				case "Dimension": return "dimen";
				case "Boolean": return "bool";
				default: return nested.ToLowerInvariant();
			}
		}

		static readonly Dictionary<int, string> files = new Dictionary<int, string>();

		/// <summary>The build's id map (Resources/resource-ids.json): {resources: [{id, type, name, resName, file, value}]}.</summary>
		static void LoadJsonMap(string path)
		{
			if (!File.Exists(path)) return;
			using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
			{
				if (doc.RootElement.TryGetProperty("resources", out var list))
				{
					foreach (var e in list.EnumerateArray())
					{
						var id = e.GetProperty("id").GetInt32();
						var type = e.GetProperty("type").GetString();
						var name = e.GetProperty("name").GetString();
						Add(type, name, id);
						if (e.TryGetProperty("resName", out var rn) && rn.ValueKind == JsonValueKind.String && rn.GetString() != name)
							byName[Key(type, rn.GetString())] = id;
						if (e.TryGetProperty("file", out var f) && f.ValueKind == JsonValueKind.String)
							files[id] = MapFile(f.GetString());
						if (e.TryGetProperty("value", out var v) && v.ValueKind == JsonValueKind.String)
							values[Key(type, name)] = v.GetString();
					}
				}
			}
		}

		/// <summary>A map's file path: absolute, or relative to the app folder (Resources/layout/x.axml) or to the resource folder.</summary>
		static string MapFile(string f)
		{
			if (Path.IsPathRooted(f)) return f;
			var app = Android.StandIn.DeviceState.AppDirectory ?? Path.GetDirectoryName(resDir);
			foreach (var root in new[] { app, Path.GetDirectoryName(resDir), resDir })
			{
				if (root == null) continue;
				var p = Path.Combine(root, f);
				if (File.Exists(p)) return p;
			}
			return Path.Combine(resDir, f);
		}

		static readonly Regex rTxtLine = new Regex(@"^int\s+(\w+)\s+(\w+)\s+(0x[0-9a-fA-F]+|-?\d+)\s*$");
		static readonly Regex pairLine = new Regex(@"^(?:(0x[0-9a-fA-F]+|-?\d+)[\s=:,]+([\w.]+)[/.](\w+)|([\w.]+)[/.](\w+)[\s=:,]+(0x[0-9a-fA-F]+|-?\d+))\s*$");

		static int ParseInt(string s)
		{
			return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s);
		}

		/// <summary>Reads R.txt-style ("int id name 0x7f..") or "type/name id" / "id type/name" maps next to the app.</summary>
		static void LoadMapFiles(string dir)
		{
			if (dir == null || !Directory.Exists(dir)) return;
			var files = Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
				.Where(f => { var n = Path.GetFileName(f).ToLowerInvariant(); return n == "r.txt" || (n.Contains("resource") && (n.EndsWith(".txt") || n.EndsWith(".map") || n.EndsWith(".tsv"))) || n.Contains("idmap") || n.Contains("id-map") || n.Contains("ids.txt"); });
			foreach (var f in files)
			{
				foreach (var raw in File.ReadLines(f))
				{
					var line = raw.Trim();
					var m = rTxtLine.Match(line);
					if (m.Success) { Add(m.Groups[1].Value, m.Groups[2].Value, ParseInt(m.Groups[3].Value)); continue; }
					m = pairLine.Match(line);
					if (m.Success)
					{
						if (m.Groups[1].Success) Add(MapTypeName(m.Groups[2].Value), m.Groups[3].Value, ParseInt(m.Groups[1].Value));
						else Add(MapTypeName(m.Groups[4].Value), m.Groups[5].Value, ParseInt(m.Groups[6].Value));
					}
				}
			}
		}

		static string MapTypeName(string t)
		{
			var i = t.LastIndexOf('.');
			if (i >= 0) t = t.Substring(i + 1);
			return char.IsUpper(t[0]) ? TypeName(t) : t;
		}

		static string FindResDir(string dir)
		{
			if (dir == null) return null;
			foreach (var name in new[] { "res", "Resources", "resources", Path.Combine("Resources", "res") })
			{
				var p = Path.Combine(dir, name);
				if (Directory.Exists(Path.Combine(p, "layout")) || Directory.Exists(Path.Combine(p, "values"))) return p;
			}
			return null;
		}

		static void LoadValues(string dir)
		{
			if (!Directory.Exists(dir)) return;
			foreach (var f in Directory.GetFiles(dir, "*.xml"))
			{
				XDocument doc;
				try { doc = XDocument.Load(f); } catch { continue; }
				foreach (var e in doc.Root.Elements())
				{
					var name = (string)e.Attribute("name");
					if (name == null) continue;
					var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") ?? "item" : e.Name.LocalName;
					if (type == "integer-array" || type == "string-array" || type == "declare-styleable" || type == "style") continue;
					if (!values.ContainsKey(Key(type, name))) values[Key(type, name)] = UnescapeString(e.Value);
				}
			}
		}

		internal static string UnescapeString(string s)
		{
			s = s.Trim();
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
			return s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
		}

		public static int GetId(string type, string name)
		{
			EnsureLoaded();
			return byName.TryGetValue(Key(type, name), out var id) ? id : 0;
		}

		public static string GetName(int id)
		{
			EnsureLoaded();
			if (byId.TryGetValue(id, out var kv)) return kv.Value;
			return FrameworkName(id);
		}

		public static string GetTypeName(int id)
		{
			EnsureLoaded();
			return byId.TryGetValue(id, out var kv) ? kv.Key : null;
		}

		static string FrameworkName(int id)
		{
			if (id == Android.Resource.Id.Content) return "android:content";
			if (id == Android.Resource.Id.List) return "android:list";
			if (id == Android.Resource.Id.Empty) return "android:empty";
			return null;
		}

		public static string GetValue(string type, string name)
		{
			EnsureLoaded();
			return values.TryGetValue(Key(type, name), out var v) ? v : null;
		}

		public static string GetValue(int id)
		{
			EnsureLoaded();
			return byId.TryGetValue(id, out var kv) ? GetValue(kv.Key, kv.Value) : null;
		}

		/// <summary>The file behind a layout/drawable resource, or null.</summary>
		public static string FindFile(string type, string name)
		{
			EnsureLoaded();
			if (name == null) return null;
			var mapped = GetId(type, name);
			if (mapped != 0 && files.TryGetValue(mapped, out var mf) && File.Exists(mf)) return mf;
			if (resDir == null) return null;
			foreach (var d in Directory.GetDirectories(resDir).Where(d => { var n = Path.GetFileName(d); return n == type || n.StartsWith(type + "-"); }).OrderBy(d => d.Length))
			{
				foreach (var f in Directory.GetFiles(d))
				{
					var fn = Path.GetFileName(f);
					var dot = fn.IndexOf('.');
					var baseName = dot < 0 ? fn : fn.Substring(0, dot);
					if (string.Equals(baseName, name, StringComparison.OrdinalIgnoreCase)) return f;
				}
			}
			return null;
		}

		public static string FindFile(int id)
		{
			EnsureLoaded();
			if (files.TryGetValue(id, out var f) && File.Exists(f)) return f;
			return byId.TryGetValue(id, out var kv) ? FindFile(kv.Key, kv.Value) : null;
		}

		/// <summary>Resolves "@string/x", "@color/x", "@dimen/x", "@android:..." references to their values.</summary>
		public static string Resolve(string raw)
		{
			for (int depth = 0; raw != null && depth < 8 && raw.StartsWith("@") && !raw.StartsWith("@+"); depth++)
			{
				var r = raw.Substring(1);
				if (r.StartsWith("android:")) return raw;
				var slash = r.IndexOf('/');
				if (slash < 0) return raw;
				var v = GetValue(r.Substring(0, slash), r.Substring(slash + 1));
				if (v == null) return raw;
				raw = v;
			}
			return raw;
		}

		/// <summary>Parses a reference "@type/name" / "@+id/name" / "@android:id/x" to its id, 0 if none.</summary>
		public static int ParseReference(string raw)
		{
			if (raw == null || !raw.StartsWith("@")) return 0;
			var r = raw.TrimStart('@', '+');
			if (r.StartsWith("android:"))
			{
				switch (r.Substring(8))
				{
					case "id/content": return Android.Resource.Id.Content;
					case "id/list": return Android.Resource.Id.List;
					case "id/empty": return Android.Resource.Id.Empty;
					default: return 0;
				}
			}
			var slash = r.IndexOf('/');
			return slash < 0 ? 0 : GetId(r.Substring(0, slash), r.Substring(slash + 1));
		}

		public static float ParseDimension(string raw, float def)
		{
			raw = Resolve(raw);
			if (string.IsNullOrEmpty(raw)) return def;
			var m = Regex.Match(raw.Trim(), @"^(-?[\d.]+)\s*(dp|dip|sp|px|pt|in|mm)?$");
			if (!m.Success) return def;
			var v = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
			var d = Android.StandIn.DeviceState.Density;
			// Sp is scaled by density alone, without the font scale Android applies. Pt, in and mm
			// use 160 times density where Android uses the screen's actual xdpi.
			switch (m.Groups[2].Value)
			{
				case "dp": case "dip": case "sp": return v * d;
				case "pt": return v * 160 * d / 72f;
				case "in": return v * 160 * d;
				case "mm": return v * 160 * d / 25.4f;
				default: return v;
			}
		}

		public static int? ParseColor(string raw)
		{
			raw = Resolve(raw);
			if (string.IsNullOrEmpty(raw) || raw[0] != '#') return null;
			var h = raw.Substring(1);
			if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
			if (h.Length == 6) h = "FF" + h;
			if (h.Length != 8) return null;
			return unchecked((int)uint.Parse(h, NumberStyles.HexNumber));
		}
	}
}
