namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// Where the build is delivered, from the build labels; with neither label it keeps the default.
	/// </summary>
	public enum AppDeploymentTarget
	{
		iTunesConnect,
		ClientDelivery
	}
}
