/*
 * Screen operations that both the gallery and share screens inherit: share prompts, progress,
 * toast and success overlays, sign-in UI, upload start and finish notices, location updates and
 * dismissal.
 */
using System;
using System.Collections.Generic;

namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// What the public-gallery operations (GalleryWebServiceBaseViewManager) need from a screen.
	/// </summary>
	public interface IGalleryWebServiceBaseViewController
	{
		/// <summary>
		/// The choice is delivered asynchronously as a ShareRemotelyResult through the callback.
		/// </summary>
		void ShowShareRemotelyPrompt(string title, string message, Action<ShareRemotelyResult> result);
		void ShowProgressOverlay(string message);
		void HideProgressOverlay();
		void ShowToastOverlay(string message);
		void ShowPublicShareSuccessOverlay(string message);
		void ShowAuthUI(object ui);
		void HideAuthUI();
		void UploadStarted();
		void UploadFinished();
		/// <summary>
		/// Updates reach the caller as string key/value pairs through updateAction until
		/// DisableLocationManager is called.
		/// </summary>
		void EnableLocationManager(Action<Dictionary<string, string>> updateAction);
		void DisableLocationManager();
		void Dismiss();
	}
}
