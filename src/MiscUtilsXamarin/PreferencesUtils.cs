/*
 * Thin typed wrappers over the Plugin.Settings store for bool, string, DateTime and int values,
 * and each call fetches CrossSettings.Current anew. Setters add or overwrite the key, and getters
 * return the given default when the key is missing.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace SelreBex.MiscUtilsXamarin
{
	public static class PreferencesUtils
	{
		static ISettings Settings => CrossSettings.Current;

		public static void SetBoolPreference(string key,Boolean val) 
		{
			Settings.AddOrUpdateValue (key, val);
		}

		public static Boolean GetBoolPreference(string key,Boolean defaultValue=false) 
		{
			return Settings.GetValueOrDefault (key, defaultValue);
		}

		public static void SetStringPreference(string key,String val) { 
			Settings.AddOrUpdateValue (key, val);
		}

		/// <summary>
		/// With no default given, a missing key reads as null.
		/// </summary>
		public static String GetStringPreference(string key,String defaultValue=null) {
			return Settings.GetValueOrDefault (key, defaultValue);
		}

		public static void SetDateTimePreference(string key,DateTime val) 
		{
			Settings.AddOrUpdateValue (key, val);
		}

		/// <summary>
		/// With no default given, a missing key reads as DateTime.MinValue.
		/// </summary>
		public static DateTime GetDateTimePreference(string key,DateTime defaultValue=new DateTime()) 
		{
			return Settings.GetValueOrDefault (key, defaultValue);
		}

		public static void SetIntPreference(string key,Int32 val) 
		{
			Settings.AddOrUpdateValue (key, val);
		}

		public static Int32 GetIntPreference(string key,Int32 defaultValue=0) 
		{
			return Settings.GetValueOrDefault (key, defaultValue);
		}
	}
}
