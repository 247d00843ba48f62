// Stand-in for Xam.Plugins.Settings 3.x (Plugin.Settings): typed values in the app's default
// shared preferences, as the Android implementation keeps them.
using System;
using Android.Content;
using Android.Preferences;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	/// <summary>
	/// Only bool, string, int and DateTime overloads exist here, while the plugin's interface also
	/// takes types such as long and double.
	/// </summary>
	public interface ISettings
	{
		bool AddOrUpdateValue(string key, bool value, string fileName = null);
		bool AddOrUpdateValue(string key, string value, string fileName = null);
		bool AddOrUpdateValue(string key, int value, string fileName = null);
		bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
		bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
		string GetValueOrDefault(string key, string defaultValue, string fileName = null);
		int GetValueOrDefault(string key, int defaultValue, string fileName = null);
		DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
		void Remove(string key, string fileName = null);
		bool Contains(string key, string fileName = null);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		static readonly Lazy<ISettings> _Implementation = new Lazy<ISettings>(() => new SettingsImplementation());

		public static ISettings Current
		{
			get { return _Implementation.Value; }
		}
	}

	/// <summary>Dates are kept as UTC ticks in a long, as the Android implementation does.</summary>
	public class SettingsImplementation : ISettings
	{
		static readonly object _Locker = new object();

		static ISharedPreferences Preferences(string fileName)
		{
			var context = Android.App.Application.Context;
			return string.IsNullOrWhiteSpace(fileName)
				? PreferenceManager.GetDefaultSharedPreferences(context)
				: context.GetSharedPreferences(fileName, FileCreationMode.Private);
		}

		bool Update(string fileName, Action<ISharedPreferencesEditor> put)
		{
			lock (_Locker) {
				var editor = Preferences(fileName).Edit();
				put(editor);
				return editor.Commit();
			}
		}

		public bool AddOrUpdateValue(string key, bool value, string fileName = null) { return Update(fileName, e => e.PutBoolean(key, value)); }
		public bool AddOrUpdateValue(string key, int value, string fileName = null) { return Update(fileName, e => e.PutInt(key, value)); }
		public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) { return Update(fileName, e => e.PutLong(key, value.ToUniversalTime().Ticks)); }

		public bool AddOrUpdateValue(string key, string value, string fileName = null)
		{
			return Update(fileName, e => {
				if (value == null)
					e.Remove(key);
				else
					e.PutString(key, value);
			});
		}

		public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
		{
			lock (_Locker) return Preferences(fileName).GetBoolean(key, defaultValue);
		}

		public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
		{
			lock (_Locker) return Preferences(fileName).GetString(key, defaultValue);
		}

		public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
		{
			lock (_Locker) return Preferences(fileName).GetInt(key, defaultValue);
		}

		public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null)
		{
			lock (_Locker) {
				var prefs = Preferences(fileName);
				if (!prefs.Contains(key))
					return defaultValue;
				return new DateTime(prefs.GetLong(key, 0), DateTimeKind.Utc);
			}
		}

		public void Remove(string key, string fileName = null)
		{
			Update(fileName, e => e.Remove(key));
		}

		public bool Contains(string key, string fileName = null)
		{
			lock (_Locker) return Preferences(fileName).Contains(key);
		}
	}
}
