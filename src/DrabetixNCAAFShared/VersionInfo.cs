/*
 * Holds build version numbers and deployment labels. The strings repeat the numeric parts:
 * VersionString is Major.Minor.Point, and AssemblyVersionString puts 0 where FullVersionString has
 * the revision.
 */
using System;

namespace SelreBex.DrabetixNCAAFShared
{
	public static class VersionInfo
	{
		/// <summary>
		/// As const values these are copied into any assembly that uses them when that assembly is
		/// compiled. The static readonly fields below are read at run time.
		/// </summary>
		public const int VersionMajor = 2;
		public const int VersionMinor = 0;
		public const int VersionPoint = 19;
		public const int VersionRevision = 1279;

		public const string FullVersionString = "2.0.19.1279";

		public const string VersionString = "2.0.19";
		public const string ShortVersionString = "2.0";
		public const string AssemblyVersionString = "2.0.19.0";
		public static readonly string VersionChangeset = "5bb8ca4d9641";
		public static readonly string VersionRelease = String.Empty;

		public static readonly string RuntimeEnvironment = "Production";

		public static readonly string DeployTag = "DiehardFan-Android-2.0";

		public static readonly string[] Labels = {
			"DieHardFan",
			"Production",
			"GooglePlay",
			"Deployment"
		};
	}
}
