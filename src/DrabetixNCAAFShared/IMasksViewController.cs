/*
 * One-method contract for closing a view controller from shared code.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IMasksViewController
	{
		void Dismiss();
	}
}
