// Stand-in for Android's Android.Content.ISharedPreferences and its editor: key/value settings
// persisted in an XML file (as Android's shared_prefs/<name>.xml), so a second start sees them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Android.Content
{
	public partial interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public partial interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	/// <summary>One preferences file; one instance per path, shared by all callers.</summary>
	public sealed partial class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> _Open = new Dictionary<string, SharedPreferences>();

		readonly string _Path;
		readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

		SharedPreferences(string path)
		{
			_Path = path;
			Load();
		}

		public static SharedPreferences Open(string path)
		{
			path = System.IO.Path.GetFullPath(path);
			lock (_Open) {
				SharedPreferences prefs;
				if (!_Open.TryGetValue(path, out prefs)) {
					prefs = new SharedPreferences(path);
					_Open[path] = prefs;
				}
				return prefs;
			}
		}

		void Load()
		{
			if (!File.Exists(_Path))
				return;
			var root = XDocument.Load(_Path).Root;
			foreach (var element in root.Elements()) {
				var name = (string)element.Attribute("name");
				var value = (string)element.Attribute("value");
				// Elements other than these five, such as Android's string sets, are skipped and
				// so vanish at the next save.
				switch (element.Name.LocalName) {
				case "string": _Values[name] = element.Value; break;
				case "int": _Values[name] = int.Parse(value, CultureInfo.InvariantCulture); break;
				case "long": _Values[name] = long.Parse(value, CultureInfo.InvariantCulture); break;
				case "float": _Values[name] = float.Parse(value, CultureInfo.InvariantCulture); break;
				case "boolean": _Values[name] = bool.Parse(value); break;
				}
			}
		}

		void Save()
		{
			var root = new XElement("map");
			foreach (var pair in _Values) {
				var value = pair.Value;
				XElement element;
				if (value is string)
					element = new XElement("string", new XAttribute("name", pair.Key), (string)value);
				else if (value is int)
					element = new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", ((int)value).ToString(CultureInfo.InvariantCulture)));
				else if (value is long)
					element = new XElement("long", new XAttribute("name", pair.Key), new XAttribute("value", ((long)value).ToString(CultureInfo.InvariantCulture)));
				else if (value is float)
					element = new XElement("float", new XAttribute("name", pair.Key), new XAttribute("value", ((float)value).ToString("R", CultureInfo.InvariantCulture)));
				else
					element = new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", ((bool)value) ? "true" : "false"));
				root.Add(element);
			}
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_Path));
			var temp = _Path + ".tmp";
			new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(temp);
			File.Move(temp, _Path, true);
		}

		public IDictionary<string, object> All
		{
			get { lock (_Values) return new Dictionary<string, object>(_Values); }
		}

		public bool Contains(string key)
		{
			lock (_Values) return _Values.ContainsKey(key);
		}

		T Get<T>(string key, T defValue)
		{
			lock (_Values) {
				object value;
				if (!_Values.TryGetValue(key, out value))
					return defValue;
				if (value is T)
					return (T)value;
				throw new InvalidCastException("Preference " + key + " is a " + value.GetType().Name + ", not a " + typeof(T).Name);
			}
		}

		public string GetString(string key, string defValue) { return Get(key, defValue); }
		public int GetInt(string key, int defValue) { return Get(key, defValue); }
		public long GetLong(string key, long defValue) { return Get(key, defValue); }
		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences _Prefs;
			readonly Dictionary<string, object> _Changes = new Dictionary<string, object>();
			readonly object _Removed = new object();
			bool _Clear;

			public Editor(SharedPreferences prefs)
			{
				_Prefs = prefs;
			}

			ISharedPreferencesEditor Put(string key, object value)
			{
				lock (_Changes) _Changes[key] = value ?? _Removed;
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
			public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
			public ISharedPreferencesEditor PutLong(string key, long value) { return Put(key, value); }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
			public ISharedPreferencesEditor Remove(string key) { return Put(key, null); }

			public ISharedPreferencesEditor Clear()
			{
				lock (_Changes) _Clear = true;
				return this;
			}

			/// <summary>As on Android, a clear applies first, then the puts and removes.</summary>
			public bool Commit()
			{
				lock (_Prefs._Values) {
					lock (_Changes) {
						if (_Clear)
							_Prefs._Values.Clear();
						foreach (var change in _Changes) {
							if (change.Value == _Removed)
								_Prefs._Values.Remove(change.Key);
							else
								_Prefs._Values[change.Key] = change.Value;
						}
						_Changes.Clear();
						_Clear = false;
					}
					try {
						_Prefs.Save();
						return true;
					} catch (IOException) {
						return false;
					}
				}
			}

			public void Apply()
			{
				// This writes to disk at once and blocks; Android's apply updates memory and
				// writes the file in the background.
				Commit();
			}
		}
	}
}
