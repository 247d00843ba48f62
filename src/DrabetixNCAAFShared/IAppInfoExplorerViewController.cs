/*
 * Explorer screen contract: reload the listing, show an image or text file by path, or close.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface IAppInfoExplorerViewController
	{
		void Dismiss();
		void ReloadData();
		void DisplayImage(string path);
		void DisplayText(string path);
	}
}
