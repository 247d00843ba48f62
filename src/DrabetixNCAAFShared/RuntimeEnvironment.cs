/*
 * Lists the four environments the shared code can run under.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public enum RuntimeEnvironment
	{
		Production,
		Staging,
		Development,
		FreeplayKiosk
	}
}
