/*
 * Holds compile-time version constants and build metadata for the authentication library. The
 * string forms repeat the numeric parts, so both must be changed together.
 */
using System;
using System.Runtime.InteropServices;

namespace SelreBex.AuthenticationManagerXamarin
{
    public static class VersionInfo
    {
        public const int VersionMajor = 2;
        public const int VersionMinor = 0;
        public const int VersionPoint = 19;
        public const int VersionRevision = 1279;
        public const string FullVersionString = "2.0.19.1279";
        public const string VersionString = "2.0.19";
        public const string ShortVersionString = "2.0";
        /// <summary>
        /// Unlike FullVersionString, the assembly version puts 0 where the revision would go.
        /// </summary>
        public const string AssemblyVersionString = "2.0.19.0";

        public static readonly string VersionChangeset = "5bb8ca4d9641";
        public static readonly string VersionRelease = String.Empty;
        public static readonly string RuntimeEnvironment = "Production";
        public static readonly string DeployTag = "DiehardFan-Android-2.0";
        public static readonly string[] Labels = new [] { "DieHardFan", "Production", "GooglePlay", "Deployment" };
    }
}
