/*
 * Handles the About screen's button taps: each one logs an analytics event, then opens a URL or
 * asks the attached view controller to act. OnEnter attaches the view controller and OnExit
 * detaches it. For three app flavors, the Visit Us and Privacy Policy links come from
 * GetLocalizedUrl, which shows progress, tries to get the device location, passes longitude and
 * latitude to a content lookup, and returns null on any failure. A null or empty URL shows a
 * connection error alert instead of opening anything.
 */
namespace SelreBex.DrabetixNCAAFShared
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Flurry.Analytics.Portable;
    using SelreBex.MiscUtilsXamarin;
	using Plugin.Geolocator.Abstractions;
	using Serilog;

	public class AboutViewManager
	{
		public AboutViewManager(ApplicationManager applicationManager)
        {
			// Both coordinates start at 1000, and the lookup receives these values until a
			// non-null location fix replaces them.
			_Position.Longitude = 1000;
			_Position.Latitude = 1000;
        }

		public void OnEnter(IAboutViewController viewController)
		{
			// The async handlers read this field after their awaits, so they act on whichever
			// controller is attached at that moment.
			_ViewController = viewController;
		}

		public void OnExit()
		{
			_ViewController = null;
		}

        public void OnCloseButtonTapped()
        {
            AnalyticsApi.LogEvent("About-Close");
            _ViewController.Dismiss();
        }

        public async void OnVisitUsButtonTapped()
        {
            // Only the three flavors below replace this fixed URL. In that path a failed lookup
            // yields null, which does not fall back to this value, so the error alert is shown.
            string visitUsUrl = DrabetixNCAAFSharedConstants.Constants.AboutVisitUsUrl;
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.OlympicsRio ||
                DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.OlympicsNations ||
				DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.NCAAF)
            {
                visitUsUrl = await GetLocalizedUrl(ApplicationManager.Instance.ContentManager.GetVisitUsUrlWithLocation);
            }
            
            if (string.IsNullOrEmpty(visitUsUrl))
            {
                // Checked because the lookup may have been awaited and OnExit may have run in the
                // meantime.
                if (_ViewController != null)
                {
                    _ViewController.ShowAlertMessage(MiscUtils.Localized("Error", "error"), MiscUtils.Localized("You must be connected to the internet to use this app.", "download_failed_message"));
                }
                return;
            }

            AnalyticsApi.LogEvent("About-VisitUs", new Dictionary<string, string>(){ { "Url", visitUsUrl } });
            
            MiscUtils.OpenUrl(visitUsUrl);
        }

        public void OnTellFriendButtonTapped()
        {
            AnalyticsApi.LogEvent("About-TellFriend");
			_ViewController.LaunchTellFriend(ApplicationManager.Instance.ContentManager.ShareEmailSubject, ApplicationManager.Instance.ContentManager.ShareEmailBody);
        }

        public void OnRateButtonTapped()
        {
            AnalyticsApi.LogEvent("About-Rate");
            _ViewController.LaunchRateApp();
        }

        /// <summary>
        /// async void: OnExit may release the view controller while the lookup is awaited, so it
        /// is checked again after the await.
        /// </summary>
        public async void OnPrivacyPolicyButtonTapped()
        {
            string privacyPolicyUrl = string.Empty;
            
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.OlympicsRio ||
                DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.OlympicsNations ||
				DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.NCAAF)
            {
                // Unlike Visit Us, the fixed privacy URL is used only for the other flavors, and
                // this result, possibly null, is taken as is.
                privacyPolicyUrl = await GetLocalizedUrl(ApplicationManager.Instance.ContentManager.GetPrivacyPolicyUrlWithLocation);
            }
            else
            {
                privacyPolicyUrl = DrabetixNCAAFSharedConstants.Constants.PrivacyPolicyUrl;
            }
            
            if (string.IsNullOrEmpty(privacyPolicyUrl))
            {
                if (_ViewController != null)
                {
                    _ViewController.ShowAlertMessage(MiscUtils.Localized("Error", "error"), MiscUtils.Localized("You must be connected to the internet to use this app.", "download_failed_message"));
                }
                return;
            }
            
            AnalyticsApi.LogEvent("About-PrivacyPolicy", new Dictionary<string, string>() { { "Url", privacyPolicyUrl } });

            MiscUtils.OpenUrl(privacyPolicyUrl);
        }

		public void OnTermsOfUseButtonTapped()
		{
            AnalyticsApi.LogEvent("About-TermsOfUse");
			MiscUtils.OpenUrl(DrabetixNCAAFSharedConstants.Constants.TermsOfServiceUrl);
		}

		public void OnSelreBexPrivacyPolicyButtonTapped()
        {
			AnalyticsApi.LogEvent("About-SelreBexPrivacyPolicy");
			MiscUtils.OpenUrl(DrabetixNCAAFSharedConstants.Constants.SelreBexPrivacyPolicyUrl);
		}

		/// <summary>
		/// getUrlFunc receives longitude first, then latitude, and its string is returned
		/// unchanged. Any exception from the location request or the lookup is logged and leaves
		/// the result null, which both callers treat as having no connection.
		/// </summary>
		async Task<string> GetLocalizedUrl(Func<double, double, Task<string>> getUrlFunc)
        {
            string url = null;
            
            _ViewController.ShowProgress();
            
            try
            {
                // A null position keeps the previous _Position, so the lookup reuses the last good
                // fix, or the starting values if there was never one.
                Position position = await MiscUtils.GetGeoLocation(100, 10000);
                if (position != null)
                {
					_Position = position;
                }
                
                url = await getUrlFunc(_Position.Longitude, _Position.Latitude);
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, string.Empty);
            }
            
            // Runs after the catch as well, so the progress indicator is cleared on both success
            // and failure, unless OnExit released the screen meanwhile.
            if (_ViewController != null)
            {
                _ViewController.ClearProgress();
            }
            
            return url;
        }

        static readonly string TAG = "AboutViewManager";

		Position _Position = new Position();
        IAboutViewController _ViewController;
	}
}
