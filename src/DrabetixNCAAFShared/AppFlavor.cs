namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// The edition the build makes, chosen from the build labels in DrabetixNCAAFSharedConstants.
	/// NCAAF, Faces, DrabetixDevelopment and Community are editions the code names that this build never picks.
	/// </summary>
	public enum AppFlavor
	{
		DieHardFan,
		MexicanNationalTeam,
		OlympicsRio,
		OlympicsNations,
		NCAAF,
		Faces,
		DrabetixDevelopment,
		Community
	}
}
