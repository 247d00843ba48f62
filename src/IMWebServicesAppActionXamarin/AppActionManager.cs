/*
 * Fetches a startup action for a brand from a web service and decides how often it may be shown.
 * GetStartupAppAction builds the request URL from the base chosen in the constructor, downloads it
 * through CachedHttpDownloader, and gives its callback a deserialized AppActionModel or null.
 * ShouldRunAppAction keeps a display count per action as a JSON dictionary in preferences,
 * increments the count on each call and compares it with the action's maxDisplay.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Newtonsoft.Json;
using Serilog;

using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.SyveTo;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.IMWebServicesAppActionXamarin
{
    public class AppActionManager
    {
        private readonly string _BaseUrl;

        private static readonly string AppActionDisplaysKey = "AppActionDisplays";
        private readonly string _Brand;

        private readonly static string TAG = "AppActionManager";

        /// <summary>
        /// The base URL depends on VersionInfo.RuntimeEnvironment from this namespace; an unlisted
        /// value leaves it null unless the environment variable below is set.
        /// </summary>
        public AppActionManager(string brand)
        {
            switch (VersionInfo.RuntimeEnvironment)
            {
            case "Production":
                _BaseUrl = "https://actions.example/api/action/v1/";
                break;
            case "Staging":
                _BaseUrl = "https://cms.example/api/action/v1/";
                break;
            case "Development":
                _BaseUrl = "https://cms.example/api/action/v1/";
                break;
            }
            // IM_SERVER_URL points the app at another server (a local one) in any environment.
            var serverUrl = System.Environment.GetEnvironmentVariable("IM_SERVER_URL");
            if (!string.IsNullOrEmpty(serverUrl))
                _BaseUrl = serverUrl.TrimEnd('/') + "/api/action/v1/";
            _Brand = brand;
        }

        public void GetStartupAppAction(Action<AppActionModel> action)
        {
            // Path.Combine appends the lowercased brand after the base's trailing slash, so brand
            // "Demo" gives .../v1/demo; the locale comes from IMWebServiceUtils.
            string actionUrl = Path.Combine(_BaseUrl, _Brand.ToLower());
            actionUrl += "?location=startup";
            actionUrl += "&locale=" + IMWebServiceUtils.GetLocale();
            actionUrl += "&platform=android";

            CachedHttpDownloader.DownloadUrl(actionUrl, (response)=>{
                // Missing content yields action(null), so callers must handle the case of no
                // action.
                if (response.Content == null)
                {
                    if (action != null)
                    {
                        action(null);
                    }
                    return;
                }

                string appActionJson = Encoding.UTF8.GetString(response.Content, 0, response.Content.Length);
                try
                {
                    var appAction = JsonConvert.DeserializeObject<AppActionModel>(appActionJson);
                    // A JSON body that deserializes to null invokes no callback at all; only a
                    // parse exception or missing content yields action(null).
                    if (appAction != null)
                    {
                        action(appAction);
                    }
                }
                catch (Exception e)
                {
                    Log.ForContext("TAG", TAG).Error(e, "Failed to deserialize app action model");
                    if (action != null)
                    {
                        action(null);
                    }
                }
            });
        }

        /// <summary>
        /// Returns false without recording anything for a null action, a missing identifier or
        /// verb_null. Otherwise every call counts as a display: with maxDisplay 2, the first two
        /// calls return true and the third returns false, and maxDisplay 0 means no limit.
        /// </summary>
        public bool ShouldRunAppAction(AppActionModel appAction)
        {
            if (appAction == null || appAction.identifier == null || appAction.verb == AppActionVerb.verb_null)
                return false;

            string prevSettings = PreferencesUtils.GetStringPreference(AppActionDisplaysKey, null);

            Dictionary<string, int> appActionDisplays = null;
            if (prevSettings != null)
            {

                Log.ForContext("TAG", TAG).Debug("Settings were not null. Deserializing...");
                try
                {
                    appActionDisplays = JsonConvert.DeserializeObject<Dictionary<string, int>>(prevSettings);
                    Log.ForContext("TAG", TAG).Debug("Deserialized settings");
                }
                catch (Exception e)
                {
                    // Unreadable stored JSON is logged and replaced by a fresh dictionary, which
                    // overwrites the stored counts below.
                    Log.ForContext("TAG", TAG).Error(e, "Failed to deserialize settings string");
                }
            }

            if (appActionDisplays == null)
            {
                Log.ForContext("TAG", TAG).Debug("Settings were null. Creating new settings");
                appActionDisplays = new Dictionary<string, int>();
            }

            int totalDisplayCount = 0;
            if (appActionDisplays.ContainsKey(appAction.identifier))
            {
                totalDisplayCount = appActionDisplays[appAction.identifier];
            }
            totalDisplayCount += 1;
            appActionDisplays[appAction.identifier] = totalDisplayCount;
            Log.ForContext("TAG", TAG).Debug("Count for app action id {0} incremented to {1}", appAction.identifier, totalDisplayCount);
            // The whole dictionary is saved back after each increment.
            prevSettings = JsonConvert.SerializeObject(appActionDisplays);
            PreferencesUtils.SetStringPreference(AppActionDisplaysKey, prevSettings);

            return (appAction.maxDisplay == 0 || totalDisplayCount <= appAction.maxDisplay);
        }
    }
}
