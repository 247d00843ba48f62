/*
 * Contract for setting a screen's main and secondary title text.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IMostDieHardSchoolViewController
	{
		void SetTitle(string title);
		void SetSecondryTitle(string secondryTitle);
	}
}
