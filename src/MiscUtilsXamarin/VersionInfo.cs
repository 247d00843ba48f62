/*
 * Build identity constants: the numeric major, minor, point and revision parts, the same version
 * as dotted strings at four precisions, plus a changeset id, environment, deploy tag and labels.
 * MiscUtils puts VersionString into its user agent.
 */
namespace SelreBex.MiscUtilsXamarin
{
	public static class VersionInfo
	{
		public const int VersionMajor = 2;
		public const int VersionMinor = 0;
		public const int VersionPoint = 19;
		public const int VersionRevision = 1279;
		public static readonly string VersionChangeset = "5bb8ca4d9641";
		public static readonly string VersionRelease = "";

		public const string FullVersionString = "2.0.19.1279";
		public const string VersionString = "2.0.19";
		public const string ShortVersionString = "2.0";
		public const string AssemblyVersionString = "2.0.19.0";

		public static readonly string RuntimeEnvironment = "Production";
		public static readonly string DeployTag = "DiehardFan-Android-2.0";

		public static readonly string[] Labels = new string[]{"DieHardFan","Production","GooglePlay","Deployment" };
	}
}
