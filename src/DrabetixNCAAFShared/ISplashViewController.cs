/*
 * Declares what a splash screen must offer: download progress, connection and action prompts that
 * take callbacks, fatal error messages, dismissal and image cycling.
 */
using System;

namespace SelreBex.DrabetixNCAAFShared
{
	public interface ISplashViewController
	{
		void ShowDownloadProgressView();
		void HideDownloadProgressView();

		void ShowMustBeConnectedMessage(string title, string message, Action okAction);

		void ShowAppActionMessage(string title, string message, bool allowCancel, Action okAction, Action cancelAction);

		void ShowFatalErrorMessage(string title, string message);
		void Dismiss();

		void CycleImage(int imageIndex, int transitionTime);
	}
}
