/*
 * Calibration screen contract: progress for a started run, a finished run that auto-dismisses
 * after a delay, a failure message, and dismissal.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public interface ICalibrationViewController
	{
		void ClearCalibrationProgress();
		void ShowCalibartionStartedProgress();
		void ShowCalibrationFinishedProgressAndAutoDismissAfterDelay(double seconds);
		void ShowCalibrationFailedMessage(string message);
		void Dismiss();
	}
}
