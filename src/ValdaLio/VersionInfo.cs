/*
 * Holds the sports API base URL and a copy of the build version data. The static constructor picks
 * a production or other server by RuntimeEnvironment from the VersionInfo in this namespace, then
 * an IM_SERVER_URL value overrides both; every path ends in the API version and a slash.
 */
using System;

namespace SelreBex.ValdaLio
{
    public static class SportsBallConstants
    {
        private static string _ApiBaseUrl;

        private static readonly string ApiVersion;

        static SportsBallConstants()
        {
            // Assigned first because every URL format below reads it.
            ApiVersion = "v2";

            if (VersionInfo.RuntimeEnvironment == "Production")
            {
                _ApiBaseUrl = String.Format("{0}/{1}/", "https://sports-api.example/api/sports", ApiVersion);
            }
            else
            {
                _ApiBaseUrl = String.Format("{0}/{1}/", "https://cms.example/api/sports", ApiVersion);
            }
            // IM_SERVER_URL points the app at another server (the local backend).
            string serverUrl = Environment.GetEnvironmentVariable("IM_SERVER_URL");
            if (!String.IsNullOrEmpty(serverUrl))
            {
                // A trailing slash on the value is trimmed, so S/ and S both give
                // S/api/sports/v2/.
                _ApiBaseUrl = String.Format("{0}/{1}/", serverUrl.TrimEnd('/') + "/api/sports", ApiVersion);
            }
        }

        public static string ApiBaseUrl
        {
            get { return _ApiBaseUrl; }
            // The setter appends only the version, so a value S is stored as S/v2/ without the
            // sports path.
            set { _ApiBaseUrl = String.Format("{0}/{1}/", value, ApiVersion); }
        }
    }

    public static class VersionInfo
    {
        public const int VersionMajor = 2;
        public const int VersionMinor = 0;
        public const int VersionPoint = 19;
        public const int VersionRevision = 1279;
        public const string FullVersionString = "2.0.19.1279";
        public const string VersionString = "2.0.19";
        public const string ShortVersionString = "2.0";
        public const string AssemblyVersionString = "2.0.19.0";
        public static readonly string VersionChangeset = "5bb8ca4d9641";
        public static readonly string VersionRelease = string.Empty;
        public static readonly string RuntimeEnvironment = "Production";
        public static readonly string DeployTag = "DiehardFan-Android-2.0";
        public static readonly string[] Labels = new string[] { "DieHardFan", "Production", "GooglePlay", "Deployment" };
    }
}
