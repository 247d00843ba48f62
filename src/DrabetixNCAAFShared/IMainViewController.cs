/*
 * Camera-screen contract: capture instructions, the swipe tutorial, countdown and recording-timer
 * display, failure messages, the sidebar, a flash effect, cheer animations, and navigation to the
 * share, calibration, masks and easter-egg screens.
 */
using System;

namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// The camera screen, as MainViewManager drives it.
	/// </summary>
	public interface IMainViewController
	{
		void ShowInitialCaptureInstructionText();
		void ShowSwipeTutorial();
		void HideSwipeTutorial();
		void UpdateViewForCountdown(bool countdown);
		void UpdateCountdown(int count);
		/// <summary>
		/// The label text and the completed fraction are passed together in a single call.
		/// </summary>
		void UpdateRecordTimerLabel(string text, float percentComplete);
		void ShowShareView();
		void ShowRecordingFailedMessage(string title, string message);
		void UpdateViewsForRecording(bool recording, bool showCaptureInstructions);
		void ShowCalibrationView();
		void ShowEasterEggView();
		void ShowMasksView();
		void ShowSidebar();
		void HideSidebar();
		/// <summary>
		/// The only query in this contract; every other member only drives the view.
		/// </summary>
		bool IsSidebarOpen();
		/// <summary>
		/// Follow-up work is handed over as completeAction instead of running after this call
		/// returns.
		/// </summary>
		void ShowFlashEffect(float animationDuration, Action completeAction);
		void ShowAnimatedCheerView(string title, string trigger, float displayDuration, float fadeOutDuration);
		void HideAnimationCheerView();
	}
}
