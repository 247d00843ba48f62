/*
 * Holds the library's version as compile-time constants and static readonly fields. Nothing
 * derives the strings from the numeric parts, so a version change means editing each matching
 * literal by hand. The const values are copied into any assembly that references them when that
 * assembly is built, while the readonly fields are read at run time.
 */
namespace SelreBex.FacePaintSDKXamarin
{
	public static class VersionInfo
	{
		public const int VersionMajor = 1;
		public const int VersionMinor = 6;
		public const int VersionPoint = 0;
		public const int VersionRevision = 25409;

		/// <summary>
		/// Major, minor, point and revision joined with dots: 1.6.0.25409.
		/// </summary>
		public const string FullVersionString = "1.6.0.25409";

		public const string VersionString = "1.6.0";
		public const string ShortVersionString = "1.6";
		/// <summary>
		/// Same major, minor and point, with the revision set to 0.
		/// </summary>
		public const string AssemblyVersionString = "1.6.0.0";

		public static readonly string VersionChangeset = "b1e6fab8088b";
		public static readonly string VersionRelease = string.Empty;

		public static readonly string RuntimeEnvironment = "Production";

		public static readonly string DeployTag = "Research/Releases/LiveDriverSDK/OSG/1.0.x";

		public static readonly string[] Labels = {"CreateFrameworkThirdParty", "XamarinBindings", "HockeyApp", "Production", "Deployment", "DynamicFramework", "FacePaintSDKDemo"};
	}
}
