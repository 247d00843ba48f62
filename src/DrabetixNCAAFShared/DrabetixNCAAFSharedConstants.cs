/*
 * Builds one shared set of per-build settings: runtime environment, app flavor, service endpoints,
 * keys, storage paths, colors and sidebar entries. The constructor reads VersionInfo once and
 * first turns its environment string and labels into RuntimeEnvironment and AppFlavor, because the
 * flavor and environment switches that follow read those two values. Most values are fixed there,
 * but the link properties are computed on every read from AppFlavor and the current locale.
 * Callers reach everything through the static Constants property, and building the instance also
 * creates any of three storage directories that are missing.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Globalization;

using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
    /// <summary>
    /// Only one object of this class exists: the constructor has no access modifier, so it is
    /// private, and _Instance holds the sole instance.
    /// </summary>
    public class DrabetixNCAAFSharedConstants
    {
		/// <summary>
		/// Created by the static field initializer; if the constructor throws, for instance on a
		/// directory it cannot create, the type fails to initialize and each later access to
		/// Constants throws TypeInitializationException.
		/// </summary>
		static readonly DrabetixNCAAFSharedConstants _Instance = new DrabetixNCAAFSharedConstants();
		public static DrabetixNCAAFSharedConstants Constants {
			get { return _Instance; }
		}
		/// <summary>
		/// Unlike the other settings this is a public field, not a get-only property, so code
		/// outside the class can overwrite the key the constructor sets.
		/// </summary>
		public string HockeyAppKey;

        /// <summary>
        /// Set from VersionInfo.RuntimeEnvironment; a string other than Production, Staging or
        /// Development leaves the enum's default zero value.
        /// </summary>
        public RuntimeEnvironment RuntimeEnvironment { get; } 
        public AppFlavor AppFlavor { get; } 

        /// <summary>
        /// Both read VersionInfo on every access instead of keeping a copy in this instance.
        /// </summary>
        public string AppChangeSet { get { return VersionInfo.VersionChangeset; } }
        public string[] AppLabels { get { return VersionInfo.Labels; } }

        public string AppScheme { get; }
        /// <summary>
        /// Left at the enum's default value when the labels contain neither iTunesConnect nor
        /// ClientDelivery.
        /// </summary>
        public AppDeploymentTarget AppDeploymentTarget { get; } 

        public string GcmSenderId { get; }
        public string AndroidAppPublicKey { get; }
        public string FacebookAppId { get; }
        /// <summary>
        /// Chosen per flavor in the constructor; for each flavor it equals WebServicesAccessKeyId,
        /// so changing one without the other breaks that match.
        /// </summary>
        public string WebServiceLeague { get; }

        public string AppActionBrand { get { return "sports"; }}

        /// <summary>
        /// The three endpoints are chosen by RuntimeEnvironment, and the IM_SERVER_URL variable
        /// read in the constructor can replace all of them.
        /// </summary>
        public string PushNotificationRegistrationBaseUrl { get; }
		public string ReceiptValidationBaseUrl { get; }
        public string ReachabilityUrl { get; }

        public uint PushNotificationTypes { get; }

        public string WebServicesAccessKeyId { get; }
        public string WebServicesAccessSharedSecret { get; }

        public string PacksDir { get; }
        public string TempDir { get; }
        public string TextureDir { get; }

        public string FacePaintSDKLicense { get; }

        public double LongPressToRecordTimeInSeconds { get { return 0.5; } }
        public int MaxRecordingTimeInSeconds { get { return 15; } }

        public string AnalyticsKey { get; }

        public string MobileAppTrackingAdvertiserId { get; }
        public string MobileAppTrackingConversionKey { get; }

        public string LogsDirectory { get; }
        public string LogFilenameFormat { get; }

        public string LocalGalleryDirectory { get; }

        public int MinimumAgeForPublicGallery { get { return 13; } }
        public string WatermarkImage { get { return "watermark"; } }
        public string ShareVideoFileName { get; }
        public string SharePhotoFileName { get; }
        public string ShareTag { get; }
        /// <summary>
        /// GetLocale is called on every read, not once at startup. A locale starting with es, such
        /// as es-MX, selects the Spanish Mexican National Team page, while en-US selects the
        /// English one. Both Olympics flavors get an empty string, so callers have to treat empty
        /// as no link.
        /// </summary>
        public string ShareSuccessLandingBannerUrl { get {
                switch (AppFlavor) {
                    case AppFlavor.DieHardFan:
                               return "http://fanhouse.example/";
                    case AppFlavor.MexicanNationalTeam:
                               if(MiscUtils.GetLocale().StartsWith("es")) {
                                    return "http://automaker.example/seleccion-mexicana/?dcp=app.gnr.LRN.mnt";
                                }
                                return "http://automaker.example/mexican-national-team/?dcp=app.gnr.LRN.mnt";
                    case AppFlavor.OlympicsRio:
                    case AppFlavor.OlympicsNations:
                               return string.Empty;
                    default:
                        throw new Exception("AppFlavor not supported");
                }
            }}
        /// <summary>
        /// Uses the same flavor and locale selection as the landing banner; only the target pages
        /// differ.
        /// </summary>
        public string ShareSuccessLineupBannerUrl { get {
                switch (AppFlavor) {
                    case AppFlavor.DieHardFan:
                               return "http://www.automaker.example/diehard-fan-app/sweepstakes?dcp=app.gnr.SWP.hdf";
                    case AppFlavor.MexicanNationalTeam:
                               if(MiscUtils.GetLocale().StartsWith("es")) {
                                    return "http://automaker.example/buildyourcar/es?dcp=app.gnr.CRO.mnt";
                                }
                                return "http://automaker.example/buildyourcar?dcp=app.gnr.CRO.mnt";

                    case AppFlavor.OlympicsRio:
                    case AppFlavor.OlympicsNations:
                               return string.Empty;
                    default:
                        throw new Exception("AppFlavor not supported");
                }
            }}
        /// <summary>
        /// Only the Mexican National Team links here are the same as those returned by
        /// ShareSuccessLandingBannerUrl.
        /// </summary>
        public string AboutVisitUsUrl { get {
                switch (AppFlavor) {
                    case AppFlavor.DieHardFan:
                               return "http://www.automaker.example/?dcp=app.gnr.HMP.hdf";
                    case AppFlavor.MexicanNationalTeam:
                               if(MiscUtils.GetLocale().StartsWith("es")) {
                                   return "http://automaker.example/seleccion-mexicana/?dcp=app.gnr.LRN.mnt";
                               }
                               return "http://automaker.example/mexican-national-team/?dcp=app.gnr.LRN.mnt";
                    case AppFlavor.OlympicsRio:
                    case AppFlavor.OlympicsNations:
                               return string.Empty;
                    default:
                        throw new Exception("AppFlavor not supported");
                }
            }}
        public string PrivacyPolicyUrl { get {
                switch (AppFlavor) {
                    case AppFlavor.DieHardFan:
                               return "http://www.automaker.example/global/privacy/?dcp=app.gnr.privacy.hdf";
                    case AppFlavor.MexicanNationalTeam:
                               if(MiscUtils.GetLocale().StartsWith("es")) {
                                   return "http://automaker.example/espanol/global/privacy?dcp=app.gnr.privacy.mnt";
                               }
                               return "http://automaker.example/global/privacy/?dcp=app.gnr.privacy.mnt";
                    case AppFlavor.OlympicsRio:
                    case AppFlavor.OlympicsNations:
                               return string.Empty;
                    default:
                        throw new Exception("AppFlavor not supported");
                }
            }}
        /// <summary>
        /// Fixed for every flavor and locale, unlike PrivacyPolicyUrl.
        /// </summary>
        public string SelreBexPrivacyPolicyUrl { get { return "http://vendor.example/privacy-policy/"; } }
        /// <summary>
        /// Unlike the other flavor-dependent links, this one returns a non-empty address for all
        /// four flavors, with a separate page for each Olympics flavor.
        /// </summary>
        public string TermsOfServiceUrl { get {
                switch (AppFlavor) {
                    case AppFlavor.DieHardFan:
                               return "http://www.automaker.example/global/terms-of-service/?dcp=app.gnr.terms.hdf";
                    case AppFlavor.MexicanNationalTeam:
                               if(MiscUtils.GetLocale().StartsWith("es")) {
                                   return "http://automaker.example/espanol/global/terms-of-service-tricolor-de-corazon?dcp=app.gnr.terms.mnt";
                               }
                               return "http://automaker.example/global/terms-of-service-tricolor-de-corazon?dcp=app.gnr.terms.mnt";
                    case AppFlavor.OlympicsRio:
                               return "http://automaker.example/diehard-fan-app/nations/terms-of-service-rio?dcp=app.gnr.TOS.rio";
                    case AppFlavor.OlympicsNations: 
                               return "http://automaker.example/diehard-fan-app/nations/terms-of-service?dcp=app.gnr.TOS.nat";
                    default:
                        throw new Exception("AppFlavor not supported");
                }
            }}
        public bool SkipAgePrompt { get { return true; } }

        public string IapEncryptionKey { get; }

        public float MaskItemPhoneScale { get; }

        public Color BackgroundColorOdd { get; }
        public Color BackgroundColorEven { get; }
        public Color SelectedTint { get; }

        /// <summary>
        /// Each feature switch is a membership test on one of these arrays, so adding a flavor to
        /// an array turns that feature on for it. As written, only DieHardFan has a hall of fame
        /// and settings, only MexicanNationalTeam has one team, and AppFlavorHasLeaderboard is
        /// false for every flavor because its array is empty.
        /// </summary>
        readonly AppFlavor[] AppFlavorsWithHallOfFame = { AppFlavor.DieHardFan };
        readonly AppFlavor[] AppFlavorsWithLeaderboard = { };
        readonly AppFlavor[] AppFlavorsWithSettings = { AppFlavor.DieHardFan };
        readonly AppFlavor[] AppFlavorsWithOneTeam = { AppFlavor.MexicanNationalTeam };
        public bool AppFlavorHasHallOfFame { get { return AppFlavorsWithHallOfFame.Contains(AppFlavor); } }
        public bool AppFlavorHasLeaderboard { get { return AppFlavorsWithLeaderboard.Contains(AppFlavor); } }
        public bool AppFlavorHasSettings { get { return AppFlavorsWithSettings.Contains(AppFlavor); } }
        public bool AppFlavorHasOneTeam { get { return AppFlavorsWithOneTeam.Contains(AppFlavor); } }

        /// <summary>
        /// Maps each sidebar label to an integer tag. The label text is the key, so two labels with
        /// the same text would make the collection initializer throw.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, int> SidebarItems { get; }
        /// <summary>
        /// Counter used only while SidebarItems is built; after the constructor it holds 7, one
        /// past the last tag.
        /// </summary>
        int SidebarTag = 0;
        public string SidebarChooseATeam { get; }
        public string SidebarCalibration { get; }
        public string SidebarMyGallery { get; }
        public string SidebarPublicGallery { get; }
        public string SidebarSettings { get; }
        public string SidebarLeaderboard { get; }
        public string SidebarTermsOfUse { get; }

        /// <summary>
        /// RuntimeEnvironment and AppFlavor are resolved first because the later switches and
        /// checks read them. The three directory paths are assigned before the loop that creates
        /// them.
        /// </summary>
        DrabetixNCAAFSharedConstants ()
		{
            switch (VersionInfo.RuntimeEnvironment) {
                case "Production":
                    RuntimeEnvironment = RuntimeEnvironment.Production;
                    break;
                case "Staging":
                    RuntimeEnvironment = RuntimeEnvironment.Staging;
                    break;
                case "Development":
                    RuntimeEnvironment = RuntimeEnvironment.Development;
                    break;
            }

            // Labels are checked in this order and the first match wins, so a build labeled both
            // DieHardFan and OlympicsRio becomes DieHardFan; with none of the three labels the
            // flavor falls back to OlympicsNations.
            if (VersionInfo.Labels.Contains("DieHardFan")) {
                AppFlavor = AppFlavor.DieHardFan;
            } else if (VersionInfo.Labels.Contains("MexicanNationalTeam")) {
               AppFlavor = AppFlavor.MexicanNationalTeam;
            } else if (VersionInfo.Labels.Contains("OlympicsRio")) {
               AppFlavor = AppFlavor.OlympicsRio;
            } else {
               AppFlavor = AppFlavor.OlympicsNations;
            }

            // iTunesConnect wins when both labels are present.
            if (VersionInfo.Labels.Contains("iTunesConnect")) {
               AppDeploymentTarget = AppDeploymentTarget.iTunesConnect;
            } else if (VersionInfo.Labels.Contains("ClientDelivery")) {
               AppDeploymentTarget = AppDeploymentTarget.ClientDelivery;
            }

            // Sidebar
            SidebarChooseATeam = "CHOOSE A TEAM";
            SidebarCalibration = "SCAN YOUR FACE";
            SidebarMyGallery = "MY GALLERY";
            SidebarPublicGallery = "FAN GALLERY / HALL OF FAME";
            SidebarSettings = "SETTINGS";
            SidebarLeaderboard = "MOST DIE HARD SCHOOL";
            SidebarTermsOfUse = "TERMS OF SERVICE / PRIVACY";
            // Post-increment hands out tags in initializer order, not in the order the properties
            // are declared: CHOOSE A TEAM 0, SCAN YOUR FACE 1, MY GALLERY 2, FAN GALLERY / HALL OF
            // FAME 3, MOST DIE HARD SCHOOL 4, SETTINGS 5, TERMS OF SERVICE / PRIVACY 6.
            SidebarTag = 0;
            SidebarItems = new System.Collections.Generic.Dictionary<string, int> {
                {SidebarChooseATeam, SidebarTag++},
                {SidebarCalibration, SidebarTag++},
                {SidebarMyGallery, SidebarTag++},
                {SidebarPublicGallery, SidebarTag++},
                {SidebarLeaderboard, SidebarTag++},
                {SidebarSettings, SidebarTag++},
                {SidebarTermsOfUse, SidebarTag++},
            };


            // Like the flavor switches after it, this one depends on AppFlavor being resolved
            // above; each flavor maps to its own app id.
            switch (AppFlavor) {
                case AppFlavor.DieHardFan:
                    FacebookAppId = "FACEBOOK_APP_ID_DIEHARDFAN";
                    break;
                case AppFlavor.MexicanNationalTeam:
                    FacebookAppId = "FACEBOOK_APP_ID_MEXICANNATIONALTEAM";
                    break;
                case AppFlavor.OlympicsRio:
                    FacebookAppId = "FACEBOOK_APP_ID_OLYMPICSRIO";
                    break;
                case AppFlavor.OlympicsNations:
                    FacebookAppId = "FACEBOOK_APP_ID_OLYMPICSNATIONS";
                    break;
                default:
                    throw new Exception("AppFlavor not supported");
            }


            switch (AppFlavor) {
            case AppFlavor.DieHardFan:
                WebServiceLeague = "NCAAF";
                break;
            case AppFlavor.MexicanNationalTeam:
                WebServiceLeague = "MNFT";
                break;
            case AppFlavor.OlympicsRio:
                WebServiceLeague = "RIO";
                    break;
            case AppFlavor.OlympicsNations:
                WebServiceLeague = "NATIONS";
                    break;
            default:
                    throw new Exception("AppFlavor not supported");
            }

            // Only Production uses the production hosts; Staging and Development both take the
            // second branch.
            if (RuntimeEnvironment == RuntimeEnvironment.Production) {
                PushNotificationRegistrationBaseUrl = "https://push.apps.vendor.example/api/devices/v1/register";
                ReceiptValidationBaseUrl = "https://iap.apps.vendor.example/api/iap/v1/verify";
                ReachabilityUrl = "https://sports.apps.vendor.example/health";
            } else {
                PushNotificationRegistrationBaseUrl = "https://cms.vendor.example/api/devices/v1/register";
				ReceiptValidationBaseUrl = "http://iap-staging.vendor.example/api/iap/v1/verify";
                ReachabilityUrl = "https://cms.vendor.example/health";
            }
            // IM_SERVER_URL points the app at another server (the local backend).
            string serverUrl = Environment.GetEnvironmentVariable("IM_SERVER_URL");
            // This check runs after the environment choice, so a non-empty value overrides all
            // three URLs in every environment, while an unset or empty variable keeps them.
            // TrimEnd removes every trailing slash, so a base of server/ or server// still gives
            // server/health and not a doubled slash.
            if (!String.IsNullOrEmpty(serverUrl)) {
                PushNotificationRegistrationBaseUrl = serverUrl.TrimEnd('/') + "/api/devices/v1/register";
                ReceiptValidationBaseUrl = serverUrl.TrimEnd('/') + "/api/iap/v1/verify";
                ReachabilityUrl = serverUrl.TrimEnd('/') + "/health";
            }


            // Chosen by flavor only; unlike AnalyticsKey, it does not vary with
            // RuntimeEnvironment.
            switch (AppFlavor) {
                case AppFlavor.DieHardFan:
                    HockeyAppKey = "HOCKEYAPP_KEY_DIEHARDFAN";
                    break;
                case AppFlavor.MexicanNationalTeam:
                    HockeyAppKey = "HOCKEYAPP_KEY_MEXICANNATIONALTEAM";
                    break;
                case AppFlavor.OlympicsRio:
                    HockeyAppKey = "HOCKEYAPP_KEY_OLYMPICSRIO";
                    break;
                case AppFlavor.OlympicsNations:
                    HockeyAppKey = "HOCKEYAPP_KEY_OLYMPICSNATIONS";
                    break;
                default:
                    throw new Exception("AppFlavor not supported");
            }

            // The key depends on both flavor and environment: Production gets the production key,
            // and every other environment shares the staging key.
            switch (AppFlavor) {
                case AppFlavor.DieHardFan:
                    if (RuntimeEnvironment == RuntimeEnvironment.Production) {
                        // Production NCAAF
                        AnalyticsKey = "ANALYTICS_KEY_DIEHARDFAN_PRODUCTION";
                    } else {
                        // Dev / Staging NCAAF
                        AnalyticsKey = "ANALYTICS_KEY_DIEHARDFAN_STAGING";
                    }
                    break;
                case AppFlavor.MexicanNationalTeam:
                    if (RuntimeEnvironment == RuntimeEnvironment.Production) {
                        // Production MNFT
                        AnalyticsKey = "ANALYTICS_KEY_MEXICANNATIONALTEAM_PRODUCTION";
                    } else {
                        // Dev / Stage MNFT
                        AnalyticsKey = "ANALYTICS_KEY_MEXICANNATIONALTEAM_STAGING";
                    }
                    break;
                case AppFlavor.OlympicsRio:
                    if (RuntimeEnvironment == RuntimeEnvironment.Production) {
                        // Production OLYMPICS RIO
                        AnalyticsKey = "ANALYTICS_KEY_OLYMPICSRIO_PRODUCTION";
                    } else {
                        // Dev / Stage OLYMPICS RIO
                        AnalyticsKey = "ANALYTICS_KEY_OLYMPICSRIO_STAGING";
                    }
                    break;
                case AppFlavor.OlympicsNations:
                    if (RuntimeEnvironment == RuntimeEnvironment.Production) {
                        // Production OLYMPICS NATIONS
                        AnalyticsKey = "ANALYTICS_KEY_OLYMPICSNATIONS_PRODUCTION";
                    } else {
                        // Dev / Stage OLYMPICS NATIONS
                        AnalyticsKey = "ANALYTICS_KEY_OLYMPICSNATIONS_STAGING";
                    }
                    break;
                default:
                    throw new Exception("AppFlavor not supported");
            }

            // For all apps (hard coded)
            switch (AppFlavor) {
            case AppFlavor.DieHardFan:
                MobileAppTrackingAdvertiserId = "MAT_ADVERTISER_ID";
                MobileAppTrackingConversionKey = "MAT_CONVERSION_KEY";
                break;
            case AppFlavor.MexicanNationalTeam:
                MobileAppTrackingAdvertiserId = "MAT_ADVERTISER_ID";
                MobileAppTrackingConversionKey = "MAT_CONVERSION_KEY";
                break;
            case AppFlavor.OlympicsRio:
                MobileAppTrackingAdvertiserId = "MAT_ADVERTISER_ID";
                MobileAppTrackingConversionKey = "MAT_CONVERSION_KEY";
                break;
            case AppFlavor.OlympicsNations:
                MobileAppTrackingAdvertiserId = "MAT_ADVERTISER_ID";
                MobileAppTrackingConversionKey = "MAT_CONVERSION_KEY";
                break;
            default:
                throw new Exception("AppFlavor not supported");
            }

			FacePaintSDKLicense = "FACEPAINT_SDK_LICENSE_PLACEHOLDER";

            // Packs and the gallery go under FileSystemUtils' offline data and public data paths,
            // while temp files and logs go under its cache directory.
            PacksDir = Path.Combine(FileSystemUtils.GetOfflineDataDir(), "packs");
            TempDir = Path.Combine(FileSystemUtils.GetCacheDir(), "temp");

            switch (AppFlavor) { 
                case AppFlavor.DieHardFan:
                    WebServicesAccessKeyId = "NCAAF";
                    WebServicesAccessSharedSecret = "WEB_SERVICES_SHARED_SECRET_DIEHARDFAN";
				    break;
                case AppFlavor.MexicanNationalTeam:
				    WebServicesAccessKeyId = "MNFT";
                    WebServicesAccessSharedSecret = "WEB_SERVICES_SHARED_SECRET_MEXICANNATIONALTEAM";
                    break;
                case AppFlavor.OlympicsRio:
				    WebServicesAccessKeyId = "RIO";
                    WebServicesAccessSharedSecret = "WEB_SERVICES_SHARED_SECRET_OLYMPICSRIO";
                    break;
                case AppFlavor.OlympicsNations:
				    WebServicesAccessKeyId = "NATIONS";
                    WebServicesAccessSharedSecret = "WEB_SERVICES_SHARED_SECRET_OLYMPICSNATIONS";
                    break;
                default:
                    throw new Exception("AppFlavor not supported");
            }

            // Logs share the cache directory with TempDir; LogFilenameFormat keeps a literal
            // {Date} token in the file name.
            LogsDirectory = Path.Combine(FileSystemUtils.GetCacheDir(), "Logs");
            LogFilenameFormat = "Log-{Date}.log";

			LocalGalleryDirectory = Path.Combine(FileSystemUtils.GetPublicDataPath(), "Gallery");

            IapEncryptionKey = "IAP_ENCRYPTION_KEY_PLACEHOLDER";

			MaskItemPhoneScale = 0.75f;

            // The parsed value carries its alpha byte: 0xFFF2F2F2 becomes A=255, R=242, G=242,
            // B=242.
            BackgroundColorOdd = Color.FromArgb(int.Parse("FFF2F2F2", NumberStyles.HexNumber));
            // FFFFFFFF parses to -1 as a signed int, which FromArgb reads as A, R, G and B all
            // 255: opaque white.
            BackgroundColorEven = Color.FromArgb(int.Parse("FFFFFFFF", NumberStyles.HexNumber));

            // Same alpha rule: 0xFFBB1845 gives A=255, R=187, G=24, B=69.
            SelectedTint = Color.FromArgb(int.Parse("FFBB1845", NumberStyles.HexNumber));

            // Creates only the directories that are missing, and Directory.CreateDirectory also
            // builds any missing parent folders. An I/O or permission error here escapes the
            // constructor and, through the static initializer, makes the whole class unusable.
            foreach (var directory in new string[] { PacksDir, LogsDirectory, LocalGalleryDirectory }) {
                if (!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }
            }

            AndroidAppPublicKey = "GOOGLE_PLAY_APP_PUBLIC_KEY_PLACEHOLDER";

            // The sender id is chosen per flavor and does not depend on RuntimeEnvironment.
            switch (AppFlavor) {
                case AppFlavor.DieHardFan:
                    GcmSenderId = "GCM_SENDER_ID_DIEHARDFAN";
                    break;
                case AppFlavor.MexicanNationalTeam:
                    GcmSenderId = "GCM_SENDER_ID_MEXICANNATIONALTEAM";
                    break;
                case AppFlavor.OlympicsRio:
                    GcmSenderId = "GCM_SENDER_ID_OLYMPICSRIO";
                    break;
                case AppFlavor.OlympicsNations:
                    GcmSenderId = "GCM_SENDER_ID_OLYMPICSNATIONS";
                    break;
                default:
                    throw new Exception("AppFlavor not supported");
            }
		}
    }
}
