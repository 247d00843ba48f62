/*
 * Exposes build identity as static members: four numeric version parts, matching string forms, and
 * labels for runtime environment and deployment.
 */
using System;

namespace SelreBex.GarreRio {
    public static class VersionInfo {
        /// <summary>
        /// Const values are copied into referencing assemblies at compile time, whereas the static
        /// readonly fields below are read at runtime.
        /// </summary>
        public const int VersionMajor = 2;
        public const int VersionMinor = 0;
        public const int VersionPoint = 19;
        public const int VersionRevision = 1279;
        public const string FullVersionString = "2.0.19.1279";
        public const string VersionString = "2.0.19";
        public const string ShortVersionString = "2.0";
        /// <summary>
        /// Matches FullVersionString except the revision part, which is 0.
        /// </summary>
        public const string AssemblyVersionString = "2.0.19.0";
        public static readonly String VersionChangeset = "5bb8ca4d9641";
        public static readonly String VersionRelease = "";
        public static readonly String RuntimeEnvironment = "Production";
        public static readonly String DeployTag = "DiehardFan-Android-2.0";
        public static readonly String[] Labels = new String[] { "DieHardFan", "Production", "GooglePlay", "Deployment"};
    }
}
