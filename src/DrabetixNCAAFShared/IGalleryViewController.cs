/*
 * Gallery screen contract that adds local and remote reloading, a loading HUD, download progress,
 * per-item action menus, prompts and navigation to the public-gallery operations it extends. Item
 * views and share senders arrive as object, so implementers cast them to their own view types.
 */
using System;
using SelreBex.ValdaLio.Gallery;

namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// The local and public gallery screen.
	/// </summary>
	public interface IGalleryViewController : IGalleryWebServiceBaseViewController
	{
		void Reload(bool isLocalGallery);
		void ShowLoadingHUD();
		void HideLoadingHUD();
		void UpdateDownloadingProgress(int progress);
		void ShowLocalGalleryActions(LocalGalleryItem galleryItem, object itemView);
		void ShowRemoteGalleryActions(RemoteGalleryItem galleryItem, object itemView);
		void ShowNativeShareView(object sender, object galleryItem);
		/// <summary>
		/// The answer comes back through the Action&lt;bool&gt; callback, not a return value, so
		/// follow-up work belongs inside it.
		/// </summary>
		void ShowDeletePrompt(string title, string message, Action<bool> result);
		/// <summary>
		/// Same callback pattern as ShowDeletePrompt.
		/// </summary>
		void ShowFlagPrompt(string title, string message, Action<bool> result);
		void ShowCalibrationView();
		void ShowMainView();
		void HideGalleryActions();
		void ShowFanListGallery(int index);
	}
}
