/*
 * Builds the Messenger sharing state from the intent that launched the app. Only an
 * android.intent.action.PICK intent sets Picking and the thread parameters from MessengerUtils.
 * Any other action gives Picking false and null ThreadParams. The intent must not be null, because
 * its Action is read at once.
 */
using System;
using Xamarin.Facebook;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Xamarin.Facebook.Messenger;
using Android.App;
using Android.Provider;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;
using Serilog;

namespace SelreBex.GarreRio {
	public class MessengerShareContext
	{
		public MessengerShareContext () {}

		public static MessengerShareContext FromIntent (Intent intent)
		{
			var result = new MessengerShareContext ();

			if (intent.Action == "android.intent.action.PICK")
			{
				result.ThreadParams = MessengerUtils.GetMessengerThreadParamsForIntent (intent);
				result.Picking = true;
			}

			return result;
		}

		public MessengerThreadParams ThreadParams {
			get; set;
		}

		public bool Picking {
			get; set;
		}
	}
}
