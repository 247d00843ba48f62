/*
 * Holds the build's version numbers as compile-time constants and its release and deployment
 * metadata as read-only static fields. The dotted version strings are literals rather than being
 * built from the four numeric parts, so any version change must edit both.
 */
namespace SelreBex.ProductManagerXamarin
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
    public const string AssemblyVersionString = "2.0.19.0";
    public static readonly string VersionChangeset = "5bb8ca4d9641";
    public static readonly string VersionRelease = "";
    public static readonly string RuntimeEnvironment = "Production";
    public static readonly string DeployTag = "DiehardFan-Android-2.0";
    public static readonly string[] Labels = {"DieHardFan","Production","GooglePlay","Deployment" };
}

}
