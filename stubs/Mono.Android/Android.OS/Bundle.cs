// Stand-in for Android's Android.OS.Bundle: a string-keyed map of values.
using System.Collections.Generic;

namespace Android.OS
{
	public partial interface IParcelable : Android.Runtime.IJavaObject
	{
	}

	public sealed partial class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle other)
		{
			foreach (var pair in other._Values)
				_Values[pair.Key] = pair.Value;
		}

		public int Size()
		{
			return _Values.Count;
		}

		public bool IsEmpty
		{
			get { return _Values.Count == 0; }
		}

		public bool ContainsKey(string key)
		{
			return _Values.ContainsKey(key);
		}

		public void Remove(string key)
		{
			_Values.Remove(key);
		}

		public void Clear()
		{
			_Values.Clear();
		}

		/// <summary>The value under key as a Java object (strings and ints boxed), or null.</summary>
		public Java.Lang.Object Get(string key)
		{
			object value;
			if (!_Values.TryGetValue(key, out value) || value == null)
				return null;
			if (value is Java.Lang.Object)
				return (Java.Lang.Object)value;
			if (value is string)
				return new Java.Lang.String((string)value);
			if (value is int)
				return new Java.Lang.Integer((int)value);
			// Values other than strings, ints and Java objects come back as a private wrapper that
			// offers only ToString. Casting the result to Java.Lang.Long or Java.Lang.Boolean
			// therefore fails here, unlike Android, which returns those boxed types.
			return new BoxedValue(value);
		}

		T GetValue<T>(string key, T defaultValue)
		{
			object value;
			if (_Values.TryGetValue(key, out value) && value is T)
				return (T)value;
			return defaultValue;
		}

		public void PutString(string key, string value) { _Values[key] = value; }
		public string GetString(string key) { return GetValue<string>(key, null); }
		public string GetString(string key, string defaultValue) { return GetValue(key, defaultValue); }
		public void PutInt(string key, int value) { _Values[key] = value; }
		public int GetInt(string key, int defaultValue) { return GetValue(key, defaultValue); }
		public void PutLong(string key, long value) { _Values[key] = value; }
		public void PutBoolean(string key, bool value) { _Values[key] = value; }
		public bool GetBoolean(string key) { return GetValue(key, false); }
		public bool GetBoolean(string key, bool defaultValue) { return GetValue(key, defaultValue); }
		public void PutStringArrayList(string key, IList<string> value) { _Values[key] = value == null ? null : new List<string>(value); }
		public IList<string> GetStringArrayList(string key) { return GetValue<IList<string>>(key, null); }
		public void PutStringArray(string key, string[] value) { _Values[key] = value; }
		public void PutParcelable(string key, IParcelable value) { _Values[key] = value; }
		public IParcelable GetParcelable(string key) { return GetValue<IParcelable>(key, null); }

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (var pair in _Values)
				parts.Add(pair.Key + "=" + pair.Value);
			return "Bundle[{" + string.Join(", ", parts) + "}]";
		}

		sealed class BoxedValue : Java.Lang.Object
		{
			readonly object _Value;

			public BoxedValue(object value)
			{
				_Value = value;
			}

			public override string ToString()
			{
				return System.Convert.ToString(_Value, System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}
