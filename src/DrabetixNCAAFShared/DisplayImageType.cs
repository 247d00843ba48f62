namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// Which picture a live camera screen shows: the painted face or the camera source image.
	/// </summary>
	public enum DisplayImageType
	{
		FacePaint,
		Source
	}
}
