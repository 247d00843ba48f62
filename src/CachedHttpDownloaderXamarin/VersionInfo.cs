namespace SelreBex.CachedHttpDownloaderXamarin {
	/// <summary>
	/// Build stamp constants; the numbers and strings must be kept in step by hand.
	/// </summary>
	public static class VersionInfo {
		/// <summary>
		/// App Major Version
		/// </summary>
		public const int VersionMajor = 2;
		/// <summary>
		/// App Minor Version
		/// </summary>
		public const int VersionMinor = 0;
		/// <summary>
		/// App Build point
		/// </summary>
		public const int VersionPoint = 19;
		/// <summary>
		/// App Revision
		/// </summary>
		public const int VersionRevision = 1279;
		/// <summary>
		/// This is the full version string
		/// </summary>
		public const string FullVersionString = "2.0.19.1279";
		/// <summary>
		/// The short version string
		/// </summary>
		public const string VersionString = "2.0.19";
		/// <summary>
		/// Major and minor only.
		/// </summary>
		public const string ShortVersionString = "2.0";
		/// <summary>
		/// The point part is zero here, unlike the full version string.
		/// </summary>
		public const string AssemblyVersionString = "2.0.19.0";
		/// <summary>
		/// The changeset the code was built with
		/// </summary>
		public static readonly string VersionChangeset = "5bb8ca4d9641";
		/// <summary>
		/// Empty here.
		/// </summary>
		public static readonly string VersionRelease = "";
		/// <summary>
		/// The runtime environment
		/// </summary>
		public static readonly string RuntimeEnvironment = "Production";
		/// <summary>
		/// Full deployment tag used for these builds
		/// </summary>
		public static readonly string DeployTag = "DiehardFan-Android-2.0";
		/// <summary>
		/// Tags given to this build for its app, environment, store and deployment.
		/// </summary>
		public static readonly string[] Labels = { "DieHardFan" ,"Production" ,"GooglePlay" ,"Deployment" };
	}
}
