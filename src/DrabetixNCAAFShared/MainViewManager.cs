/*
 * Connects the main camera screen's view controller to the app's recording, camera and face-paint
 * managers. OnEnter subscribes to manager events and OnExit unsubscribes, and a reference count
 * keeps the view controller until every OnEnter has a matching OnExit. User input (taps, long
 * presses, swipes) selects masks and animated cheers, takes snapshots or drives video recording,
 * and shows or hides overlays on the view. The chosen mask and animation go to ApplyMasks, which
 * clears the face paint and passes the new list to CurrentMaskChangedCallBack. Tutorial,
 * capture-instruction and cheer-view state is kept in persisted boolean preferences, and timer
 * callbacks send view updates through MiscUtils.RunOnUIThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Akavache;
using System.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using SelreBex.CameraManagerXamarin;
using SelreBex.ValdaLio.Content;
using SelreBex.RecordManagerXamarin;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ProductManagerXamarin;
using Matrix = OpenTK.Matrix4;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Serilog;
using Microsoft.CSharp;
using Flurry.Analytics.Portable;

namespace SelreBex.DrabetixNCAAFShared
{
	public class MainViewManager
	{
		/// <summary>
		/// Receives each list that ApplyMasks builds: the current mask first, then the current
		/// animation, with either left out when unset. It is not called while it is null.
		/// </summary>
		public Action<List<MaskModel>> CurrentMaskChangedCallBack;
		private readonly ApplicationManager _ApplicationManager;
		private IMainViewController _ViewController;


		/// <summary>
		/// The minutes part is always the literal "0". Both seconds values are formatted with "D2",
		/// so 7 of 15 seconds shows as "0:07 / 0:15".
		/// </summary>
		private static readonly string RecordingTimerFormatString = "0:{0} / 0:{1}";

		/// <summary>
		/// Backing flag for the Recording property. It is volatile so that a read on one thread
		/// sees the latest write from another, such as the UI-thread writes in the recording
		/// callbacks.
		/// </summary>
		private volatile bool _Recording;

		/// <summary>
		/// Fires about every 16 ms while a recording runs so the timer label and progress can be
		/// refreshed. It is disposed and set to null on stop, cancel, finish, failure or when the
		/// maximum time is reached.
		/// </summary>
		private Timer _RecordingTimer;
		/// <summary>
		/// This preference and the video key below record whether the user has captured a photo and
		/// a video. ShowCaptureInstructions stays true until both are set.
		/// </summary>
		private static readonly string MessengerUserCaptureImageKey = "MessengerUserCaptureImage";
		private static readonly string MessengerUserCaptureVideoKey = "MessengerUserCaptureVideo";

		/// <summary>
		/// Set once the swipe tutorial has been dismissed. After that, the tutorial is not shown
		/// again and the capture instructions are allowed to appear.
		/// </summary>
		private static readonly string HasShownTutorialOverlayKey = "HasShownTutorialOverlay";
		private static readonly string ShowAnimatedCheersViewKey = "ShowAnimatedCheersView";


		private static readonly float FlashEffectAnimationDuration = 0.125f;
		private Timer _CountdownTimer;
		/// <summary>
		/// Counts down from 3 as the countdown timer ticks. DoCountdown reads and decrements it
		/// under _CountdownTimerLock.
		/// </summary>
		private int _CountdownCount;
		private bool _RecordOnCountdownFinish;
		private DateTime _RecordingStartTime;
		/// <summary>
		/// Incremented by OnEnter and decremented by OnExit. The view controller is released only
		/// when this count returns to zero.
		/// </summary>
		private int _RefCounter;
		private object _CountdownTimerLock = new object();
		/// <summary>
		/// Guards _RecordingTimer against a timer tick and a stop or cancel disposing it at the
		/// same time. Monitor locks are re-entrant, so UpdateRecordingTimer can call StopRecording
		/// while it holds this lock.
		/// </summary>
		private object _RecordTimerLock = new object();

		private static readonly string TAG = "MainViewManager";

		// CTOR
		public MainViewManager(ApplicationManager applicationManager)
		{
			_ApplicationManager = applicationManager;

			// Starts at zero; OnEnter raises it and OnExit lowers it.
			_RefCounter = 0;
		}

		// Lifecycle

		public void OnCreate()
		{
		}

		public void OnEnter(IMainViewController viewController)
		{
			_ViewController = viewController;

			// Each OnEnter adds these handlers again, so every OnEnter needs a matching OnExit to
			// avoid duplicate handlers.
			_ApplicationManager.RecordingManager.RecordingStarted += OnRecordingStarted;
			_ApplicationManager.RecordingManager.RecordingFinished += OnRecordingFinished;
			_ApplicationManager.RecordingManager.RecordingFailed += OnRecordingFailed;

            _ApplicationManager.CameraManager.DeviceChanged += OnCameraDeviceChanged;

            _ApplicationManager.FacePaintManager.PreprocessingStarted += OnPreprocessingStarted;
            _ApplicationManager.FacePaintManager.PreprocessingFinished += OnPreprocessingSucceeded;
            _ApplicationManager.FacePaintManager.TriggerFired += OnTriggerFired;

			// This step can clear the capture flags after a forced close, so it must run before
			// anything reads ShowCaptureInstructions.
			ShowInitialCaptureInstructionText();

			ShowTutorialOverlay();

			// Only this app flavor uses animated cheers. UpdateAnimation re-applies or clears the
			// animation to match the current setting.
			if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DieHardFan)
			{
				UpdateAnimation();
            }


			_RefCounter++;
		}

		public void OnExit()
		{
			// A call without an earlier OnEnter has nothing to detach and returns at once.
			if (_ViewController == null)
			{
				return;
			}

			_ViewController.HideSidebar();

			_ApplicationManager.RecordingManager.RecordingStarted -= OnRecordingStarted;
			_ApplicationManager.RecordingManager.RecordingFinished -= OnRecordingFinished;
			_ApplicationManager.RecordingManager.RecordingFailed -= OnRecordingFailed;

            _ApplicationManager.CameraManager.DeviceChanged -= OnCameraDeviceChanged;

            _ApplicationManager.FacePaintManager.PreprocessingStarted -= OnPreprocessingStarted;
            _ApplicationManager.FacePaintManager.PreprocessingFinished -= OnPreprocessingSucceeded;
            _ApplicationManager.FacePaintManager.TriggerFired -= OnTriggerFired;

			_RefCounter--;
			// The controller is cleared only at zero, so an inner exit does not leave a
			// still-entered screen without a view.
			if (_RefCounter == 0)
			{
				_ViewController = null;
			}
		}

		// Input

		public void OnMasksButtonTapped()
		{
			HideTutorialOverlay();

			if (_ViewController != null)
			{
				_ViewController.ShowMasksView();
			}
		}

		public void OnToggleCameraButtonTapped()
		{
			_ApplicationManager.CameraManager.ToggleCamera();
			_ApplicationManager.FacePaintManager.DiscardInputFrameBufferFrames();
		}

		public void OnToggleSidebarButtonTapped()
		{
			if (_ViewController != null)
			{
				if (_ViewController.IsSidebarOpen())
				{
                    AnalyticsApi.LogEvent("Main-Sidebar", new Dictionary<string, string> { { "Action", "Closed" } });

					_ViewController.HideSidebar();
				}
				else
				{
                    AnalyticsApi.LogEvent("Main-Sidebar", new Dictionary<string, string> { { "Action", "Opened" } });

					_ViewController.ShowSidebar();
				}
			}
		}

		public void OnCaptureButtonTapped()
		{
            // Reads CurrentTeam and CurrentMask from the shared content manager for analytics, so
            // both are expected to be set before a capture.
            DiehardFanContentManager contentManager = ApplicationManager.Instance.ContentManager;
            AnalyticsApi.LogEvent("Main-Capture", new Dictionary<string, string> { { "Team", contentManager.CurrentTeam.school }, { "Mask", contentManager.CurrentMask.name } });
			TakeSnapshot();
		}

		public void OnCaptureButtonLongPressDown()
		{
			StartRecording();
		}

		public void OnCaptureButtonLongPressUp()
		{
			// A long-press release only stops a recording that is actually running, so releasing
			// after a cancel does nothing.
			if (Recording == true)
			{
				StopRecording();
			}
		}

		public void OnCaptureButtonLongPressCancel()
		{
			if (Recording == true)
			{
				CancelRecording();
			}
		}

		public void OnToggleCameraMessageResult(bool calibrate)
		{
			AnalyticsApi.LogEvent("Main-ToggleCamera", new Dictionary<string, string> { { "Calibrate", calibrate.ToString() } });

			if (calibrate && _ViewController != null)
			{
				_ViewController.ShowCalibrationView();
			}
		}

		public void OnMaskSelected(MaskModel mask)
		{
			SelectMask(mask, true);
		}

		public void OnApplyMasks(List<MaskModel> masks)
		{
			// With animations on and at least two entries, the first entry is the mask and the
			// second is the animation, and both are applied as given. Otherwise the animation is
			// dropped and only the first entry is selected, so the list must not be empty.
			if (GetAnimationSettingStatus() && masks.Count > 1)
			{
				CurrentMask = masks[0] == null ? null : masks[0];
				CurrentAnimation = masks[1] == null ? null : masks[1];
				ApplyMasks(masks);
			}
			else
			{
				CurrentAnimation = null;

				SelectMask(masks[0], true);
			}
		}

		public void OnTutorialOverlayClicked()
		{
			Log.ForContext("TAG", TAG).Information("OnTutorialOverlayClicked");

			HideTutorialOverlay();
		}

		public void OnSwipeLeft()
		{
			Log.ForContext("TAG", TAG).Information("OnSwipeLeft");

			AnalyticsApi.LogEvent("Main-SwipeLeft");

			// In this flavor, swiping does not dismiss the tutorial; elsewhere the first swipe
			// hides it.
			if (DrabetixNCAAFSharedConstants.Constants.AppFlavor != AppFlavor.DieHardFan)
			{
				HideTutorialOverlay();
			}

			SelectNextMask(true);
		}

		public void OnSwipeRight()
		{
			Log.ForContext("TAG", TAG).Information("OnSwipeRight");

			AnalyticsApi.LogEvent("Main-SwipeRight");

			if (DrabetixNCAAFSharedConstants.Constants.AppFlavor != AppFlavor.DieHardFan)
			{
				HideTutorialOverlay();
			}

			SelectNextMask(false);
		}

		public void OnSwipeTop()
		{
			Log.ForContext("TAG", TAG).Information("OnSwipeTop");
			// Vertical swipes cycle animated cheers only when the setting is on and at least one
			// animation exists. Otherwise the swipe is ignored.
			if (GetAnimationSettingStatus() == false || CollectionUtils.IsNullOrEmpty(AllAnimations))
			{
				Log.ForContext("TAG", TAG).Information("Skipped applying animations");
				return;
			}

			// Setting the flag lets the next animation selection show the cheer instructions once;
			// ShowAnimatedCheerView clears it again.
			ShouldShowAnimatedCheersView = true;

			AnalyticsApi.LogEvent("Main-SwipeTop: Animated cheer");

			SelectNextAnimation(true);
		}

		public void OnSwipeBottom()
		{
			Log.ForContext("TAG", TAG).Information("OnSwipeBottom");
			if (GetAnimationSettingStatus() == false || CollectionUtils.IsNullOrEmpty(AllAnimations))
			{
				Log.ForContext("TAG", TAG).Information("Skipped applying animations");
				return;
			}

			ShouldShowAnimatedCheersView = true;

			AnalyticsApi.LogEvent("Main-SwipeBottom: Animated cheer");

			SelectNextAnimation(false);
		}

		public void OnCurrentTeamChanged()
		{
			// Rebuilds the mask and animation lists for the new team and clears both selections. A
			// later SelectFirstMask can then choose fresh items.
			SplitMasksAndAnimations();

			CurrentMask = null;
			CurrentAnimation = null;
		}

		public void SelectFirstMask()
		{
			if (CollectionUtils.IsNullOrEmpty(AllMasks) == false)
			{
				var firstMask = AllMasks[0];
				SelectMask(firstMask, false);
			}

			// The animation is selected after the mask, so the list that finally reaches
			// ApplyMasks holds both. Selection is still skipped for an item whose tech file is not
			// ready.
			if (GetAnimationSettingStatus() == true)
			{
				if (CollectionUtils.IsNullOrEmpty(AllAnimations) == false)
				{
					var firstAnimation = AllAnimations[0];
					SelectMask(firstAnimation, false);
				}
			}
			else
			{
				Log.ForContext("TAG", TAG).Information("Skipped applying first animation");
			}
		}

		public void CancelRecordingByMissingMic()
		{
			// Only resets the flag and the view. The recording manager and the timer are not
			// touched here.
			Recording = false;
		}

		public void OnShowEasterEgg()
		{
			AnalyticsApi.LogEvent("Main-ShowEasterEgg");

			if (_ViewController != null)
			{
				_ViewController.ShowEasterEggView();
			}
		}

		// Private Utils
		private void TakeSnapshot()
		{
			if (_ViewController != null)
			{
				// The capture runs in the flash effect's completion callback. The view controller
				// is checked again after the await because OnExit may release it in the meantime.
				_ViewController.ShowFlashEffect(FlashEffectAnimationDuration, async () =>
				{
					var result = await _ApplicationManager.RecordingManager.TakeSnapshot();
					if (result == true)
					{
                        // A successful photo counts toward hiding the capture instructions.
                        PreferencesUtils.SetBoolPreference(MessengerUserCaptureImageKey, true);


                        if (_ViewController != null)
                        {
                            _ViewController.ShowShareView();
                        }

					}
					else
					{
						if (_ViewController != null)
						{
                            _ViewController.ShowRecordingFailedMessage("Error".Localized("error"), "Recording has failed. Please ensure you have enough space on your device and try again.".Localized("recording_failed_message"));
						}

						Log.ForContext("TAG", TAG).Error("Snapshot failed");
					}
				});
			}
		}

		private void StartRecording()
		{
			if (_ViewController != null)
			{
				// Setting Recording first updates the view before the recording manager starts.
				// The label starts at zero seconds with zero progress.
				Recording = true;

				var recordingTimerText = string.Format(RecordingTimerFormatString, 0.ToString("D2"), DrabetixNCAAFSharedConstants.Constants.MaxRecordingTimeInSeconds.ToString("D2"));
				_ViewController.UpdateRecordTimerLabel(recordingTimerText, 0f);

                // Starting a video counts toward hiding the capture instructions, whether or not
                // the recording later succeeds.
                PreferencesUtils.SetBoolPreference(MessengerUserCaptureVideoKey, true);

				_ApplicationManager.RecordingManager.StartRecording();
			}
		}

		private void StopRecording()
		{
            lock (_RecordTimerLock)
            {
                if (_RecordingTimer != null)
                {
                    _RecordingTimer.Dispose();
                    _RecordingTimer = null;
                }

                // The timer is disposed before the manager is told to stop, so no tick refreshes
                // the label during the stop. Recording stays true until OnRecordingFinished or
                // OnRecordingFailed resets it.
                _ApplicationManager.RecordingManager.StopRecording();
            }
		}

		private void CancelRecording()
		{
            lock (_RecordTimerLock)
            {
                Recording = false;

                // In any other recording mode, cancelling only resets the Recording flag and
                // leaves the manager and the timer as they are.
                if (_ApplicationManager.RecordingManager.RecordingMode == RecordingMode.Video)
                {
                    if (_RecordingTimer != null)
                    {
                        _RecordingTimer.Dispose();
                        _RecordingTimer = null;
                    }

                    _ApplicationManager.RecordingManager.CancelRecording();
                }
            }
		}

		private void ShowInitialCaptureInstructionText()
		{
			// After a forced close, both capture flags are cleared so the capture instructions
			// appear again. The force-close flag is then reset so this happens once per forced
			// close.
			if (_ApplicationManager.IsAppForceClosed == true)
			{
				// CLEARING FLAG, SO INSTRUCTION WILL BE DISPLAYED
				PreferencesUtils.SetBoolPreference(MessengerUserCaptureImageKey, false);
				PreferencesUtils.SetBoolPreference(MessengerUserCaptureVideoKey, false);

				_ApplicationManager.IsAppForceClosed = false;
			}

			// DISPLAY ONLY IF Swipe Tutorial was completed
			if (PreferencesUtils.GetBoolPreference(HasShownTutorialOverlayKey) == true && _ViewController != null)
			{
				_ViewController.ShowInitialCaptureInstructionText();
			}
		}

		private void ShowTutorialOverlay()
		{
			if (PreferencesUtils.GetBoolPreference(HasShownTutorialOverlayKey) == true)
			{
				return;
			}

			if (_ViewController != null)
			{
				_ViewController.ShowSwipeTutorial();
			}
		}

		private void HideTutorialOverlay()
		{
			// Once the tutorial has been recorded as shown, hiding is a no-op. The steps below
			// therefore run only on the first dismissal.
			if (PreferencesUtils.GetBoolPreference(HasShownTutorialOverlayKey) == true)
			{
				return;
			}

			if (_ViewController != null)
			{
				// The flag is saved before the view changes. A repeated call, such as a swipe
				// followed by a tap, then returns early.
				PreferencesUtils.SetBoolPreference(HasShownTutorialOverlayKey, true);

				_ViewController.HideSwipeTutorial();
				_ViewController.ShowInitialCaptureInstructionText();

				ShowAnimatedCheerView();
			}
		}

		private void UpdateRecordingTimer()
		{
			// Elapsed time comes from the wall clock since OnRecordingStarted, not from counting
			// ticks. For example, with a 15-second maximum and 7.4 s elapsed, the label reads
			// "0:07 / 0:15" and progress is about 0.49.
			var recordingTime = DateTime.Now - _RecordingStartTime;
			var maxRecordingTime = new TimeSpan(0, 0, DrabetixNCAAFSharedConstants.Constants.MaxRecordingTimeInSeconds);

			// Once past the maximum, the first tick to find the timer disposes it and stops the
			// recording. This tick still goes on to draw a final label, whose progress may be
			// slightly above 1.
			if (recordingTime > maxRecordingTime)
			{
                // Ticks can overlap, so only the one that still finds the timer stops the recording.
                lock (_RecordTimerLock)
                {
                    if (_RecordingTimer != null)
                    {
                        _RecordingTimer.Dispose();
                        _RecordingTimer = null;
                        StopRecording();
                    }
                }
			}


			var consumedSeconds = (int)recordingTime.TotalSeconds;
			var totalSeconds = (int)maxRecordingTime.TotalSeconds;
			var recordingTimerText = string.Format(RecordingTimerFormatString, consumedSeconds.ToString("D2"), totalSeconds.ToString("D2"));

			var recordingProgress = (float)(recordingTime.TotalSeconds / maxRecordingTime.TotalSeconds);

			// Timer ticks run on a thread-pool thread, so the label update is sent to the UI
			// thread.
			MiscUtils.RunOnUIThread(() =>
			{
				if (_ViewController != null)
				{
					_ViewController.UpdateRecordTimerLabel(recordingTimerText, recordingProgress);
				}
			});
		}

		private void StartCountdown()
		{
			if (_ViewController != null)
			{
				_ViewController.UpdateViewForCountdown(true);

				// The timer fires at once and then every second. Ticks one to three show 3, 2 and
				// 1, and the fourth tick, about three seconds in, ends the countdown and starts
				// the capture.
				_CountdownCount = 3;
				_CountdownTimer = new Timer((x) =>
				{
					DoCountdown();
				}, null, 0, 1000);
			}
		}

		private void DoCountdown()
		{
            lock (_CountdownTimerLock)
            {
                // CountdownCanceled is checked on every tick, so a cancel takes effect at the next
                // one-second tick. The flag itself is not reset here.
                if (CountdownCanceled == true)
                {
                    // dispose of timer

                    _CountdownTimer.Dispose();
                    _CountdownTimer = null;

                    MiscUtils.RunOnUIThread(() =>
                    {
                        if (_ViewController != null)
                        {
                            _ViewController.UpdateViewForCountdown(false);
                        }
                    });

                    return;
                }

                if (_CountdownCount > 0)
                {
                    // The value is copied before the decrement because the UI lambda runs later
                    // and must show the count from this tick.
                    var count = _CountdownCount;
                    _CountdownCount--;

                    MiscUtils.RunOnUIThread(() =>
                    {
                        if (_ViewController != null)
                        {
                            _ViewController.UpdateCountdown(count);
                        }
                    });

                    return;
                }

                _CountdownTimer.Dispose();
                _CountdownTimer = null;

                MiscUtils.RunOnUIThread(() =>
                {
                    if (_ViewController != null)
                    {
                        _ViewController.UpdateViewForCountdown(false);
                    }


                    // _RecordOnCountdownFinish chooses between starting a video and taking a
                    // snapshot once the countdown ends.
                    if (_RecordOnCountdownFinish == true)
                    {
                        StartRecording();
                    }
                    else
                    {
                        TakeSnapshot();
                    }
                });
            }
		}

		// Callbacks
		private void OnRecordingStarted()
		{
			Log.ForContext("TAG", TAG).Information("OnRecordingStarted");

			// This start time feeds both the running label and the duration logged in
			// OnRecordingFinished.
			_RecordingStartTime = DateTime.Now;

			// Any timer left from an earlier recording is replaced, so only one ticks at a time.
			if (_RecordingTimer != null)
			{
				_RecordingTimer.Dispose();
				_RecordingTimer = null;
			}

			// Due time 0 and a 16 ms period refresh the label right away and then roughly sixty
			// times a second.
			_RecordingTimer = new Timer((x) =>
			{
				UpdateRecordingTimer();
			}, null, 0, 16);
		}

		private void OnRecordingFinished()
		{
			Log.ForContext("TAG", TAG).Information("OnRecordingFinished");

			var elapsedTime = DateTime.Now - _RecordingStartTime;
			// The duration is truncated to whole seconds, so 7.9 s is logged as "7".
			var time = (int)elapsedTime.TotalSeconds;
			var contentManager = ApplicationManager.Instance.ContentManager;
			AnalyticsApi.LogEvent("Main-Record", new Dictionary<string, string>   { { "Success", true.ToString() }, { "Type", "Movie" }, { "Duration", time.ToString() }, 
                                                                                      { "Team", contentManager.CurrentTeam.school }, { "Mask", contentManager.CurrentMask.name} });

			if (_RecordingTimer != null)
			{
				_RecordingTimer.Dispose();
				_RecordingTimer = null;
			}

			// Recording is reset on the UI thread because its setter updates the view.
			MiscUtils.RunOnUIThread(() =>
			{
				Recording = false;

				if (_ViewController != null)
				{
					_ViewController.ShowShareView();
				}
			});
		}

		private void OnRecordingFailed()
		{
			Log.ForContext("TAG", TAG).Information("OnRecordingFailed");

			AnalyticsApi.LogEvent("Main-Record", new Dictionary<string, string>   { { "Success", false.ToString() }, { "Type", "Movie" } });

			if (_RecordingTimer != null)
			{
				_RecordingTimer.Dispose();
				_RecordingTimer = null;
			}

			MiscUtils.RunOnUIThread(() =>
			{
				Recording = false;

				if (_ViewController != null)
				{
					_ViewController.ShowRecordingFailedMessage("Error".Localized("error"), "Recording has failed. Please ensure you have enough space on your device and try again.".Localized("recording_failed_message"));
				}
			});
		}

		private void OnCameraDeviceChanged()
		{
			Log.ForContext("TAG", TAG).Information("OnCameraDeviceChanged");

			// Each camera device change logs an event and opens the calibration view on the UI
			// thread.
			MiscUtils.RunOnUIThread(() =>
			{
				if (_ViewController != null)
				{
					AnalyticsApi.LogEvent("Main-ToggleCamera");

					if (_ViewController != null)
					{
						_ViewController.ShowCalibrationView();
					}
				}
			});
		}

		/// <summary>
		/// True moves forward (left swipe) and false moves back
		/// (right swipe). Both directions wrap around the ends of the list. If CurrentMask is not
		/// in the list, IndexOf returns -1. Moving forward from -1 picks index 0; moving back picks
		/// the last mask. The list must not be empty.
		/// </summary>
		private void SelectNextMask(bool forward)
		{
			// For example, with 5 masks and the current one at index 4, moving forward gives 5,
			// which wraps to 0.
			var nextIndex = AllMasks.IndexOf(CurrentMask);
			if (forward == false)
			{
				nextIndex -= 1;
				if (nextIndex < 0)
				{
					nextIndex = AllMasks.Count - 1;
				}
			}
			else
			{
				nextIndex += 1;
				if (nextIndex >= AllMasks.Count)
				{
					nextIndex = 0;
				}
			}

			var destinationMask = AllMasks[nextIndex];
			SelectMask(destinationMask, true);
		}

		private void SelectNextAnimation(bool forward)
		{
			// Works like SelectNextMask. With 4 animations and none current, IndexOf gives -1;
			// moving forward picks index 0, and moving back picks index 3. The list must not be
			// empty.
			var nextIndex = AllAnimations.IndexOf(CurrentAnimation);
			if (forward == false)
			{
				nextIndex -= 1;
				if (nextIndex < 0)
				{
					nextIndex = AllAnimations.Count - 1;
				}
			}
			else
			{
				nextIndex += 1;
				if (nextIndex >= AllAnimations.Count)
				{
					nextIndex = 0;
				}
			}

			var destinationMask = AllAnimations[nextIndex];
			SelectMask(destinationMask, true);
		}

		private void SelectMask(MaskModel mask, bool logEvent)
		{
			var pack = (ContentPackModel)mask.pack.Target;
			// A mask counts as owned only when its pack is free. This value is used only in the
			// analytics event.
			var owned = pack.productType == ProductType.Free;

			if (logEvent == true)
			{
				AnalyticsApi.LogEvent("Main-MaskSelected", new Dictionary<string, string>  { { "Name", mask.name }, { "ID", mask.id }, { "Owned", owned.ToString() } });
			}

			// A mask whose tech file is not ready leaves the current selection and face paint
			// unchanged.
			if (mask.IsTechFileReady == true)
			{
				// Animations and masks are tracked separately, so selecting one keeps the other.
				// Both are then re-applied together.
				if (IsAnimation(mask) == true)
				{
					CurrentAnimation = mask;
					// Cheer instructions show only after the swipe tutorial is finished, so the
					// two overlays never appear together.
					if (PreferencesUtils.GetBoolPreference(HasShownTutorialOverlayKey) == true)
					{
						ShowAnimatedCheerView();
					}
				}
				else
				{
					CurrentMask = mask;
				}

				// The mask is always placed before the animation, which is the order OnApplyMasks
				// expects.
				var tempMasks = new List<MaskModel>();
				if (CurrentMask != null)
				{
					tempMasks.Add(CurrentMask);
				}
				if (CurrentAnimation != null)
				{
					tempMasks.Add(CurrentAnimation);
				}
				ApplyMasks(tempMasks);
			}
		}

		private void OnPreprocessingStarted()
		{
			Log.ForContext("TAG", TAG).Information("OnPreprocessingStarted");
		}

		private void OnPreprocessingSucceeded()
		{
			Log.ForContext("TAG", TAG).Information("OnPreprocessingSucceeded");
		}

        private void OnTriggerFired(string trigger)
		{
			Log.ForContext("TAG", TAG).Information("OnTriggerFired");
			// Only mouth-open triggers are handled. A trigger that also contains "start" is logged
			// when an animation is active, and any mouth-open trigger hides the cheer
			// instructions.
			if (trigger.Contains("mouthopen") == false)
			{
				return;
			}

			if (trigger.Contains("start") && CurrentAnimation != null)
			{
				AnalyticsApi.LogEvent("Main-TriggerFired", new Dictionary<string, string> { { "ID", CurrentAnimation.id }, { "School", ApplicationManager.Instance.ContentManager.CurrentTeam.school }, { "Cheer", CurrentAnimation.name } });
			}

            MiscUtils.RunOnUIThread(() =>
            {
				if (_ViewController != null)
				{
					_ViewController.HideAnimationCheerView();
				}

            });
		}

		private void SplitMasksAndAnimations()
		{
			var categories = _ApplicationManager.ContentManager.Categories;

			// With no categories loaded, the existing lists stay as they are.
			if (categories == null)
			{
				return;
			}

			// Only the first category of each type is used. If no such category exists, that list
			// keeps its earlier contents rather than being emptied.
			var category = categories.Find(IsMaskCategory);
			if (category != null)
			{
				AllMasks = new List<MaskModel>(_ApplicationManager.ContentManager.AllMasks.FindAll((m) => { return m.category == category.id; }));
			}

			category = categories.Find(IsAnimationCategory);
			if (category != null)
			{
				AllAnimations = new List<MaskModel>(_ApplicationManager.ContentManager.AllMasks.FindAll((m) => { return m.category == category.id; }));
			}
		}

		private bool IsMaskCategory(CategoryModel category)
		{
			return category.type == "mask";
		}

		private bool IsAnimationCategory(CategoryModel category)
		{
			return category.type == "animation";
		}

		private bool IsAnimation(MaskModel mask)
		{
			var category = _ApplicationManager.ContentManager.Categories.Find(IsAnimationCategory);
			// A mask counts as an animation only if it belongs to the first animation category;
			// when there is none, the answer is false.
			return category != null ? mask.category == category.id : false;
		}

		public void ShowAnimatedCheerView()
		{
			// The instructions appear only when an animation is selected and a swipe has requested
			// them.
			if (CurrentAnimation == null || ShouldShowAnimatedCheersView == false)
			{
				Log.ForContext("TAG", TAG).Information("not displaying animated cheer instructions");
				return;
			}

			var title = CurrentAnimation.name;
			// Only the first trigger's text is shown; an animation without triggers shows an empty
			// string.
			var trigger = CurrentAnimation.triggers.Count > 0 ? CurrentAnimation.triggers[0].text : string.Empty;

			MiscUtils.RunOnUIThread(() =>
			{
				if (_ViewController != null)
				{
					_ViewController.ShowAnimatedCheerView(title, trigger, 2f, 1f);
				}
			});

			// The flag is cleared right after the UI update is queued, so each request shows the
			// view only once.
			ShouldShowAnimatedCheersView = false;
		}

		private void UpdateAnimation()
		{
			if (GetAnimationSettingStatus())
			{
				if (CollectionUtils.IsNullOrEmpty(AllAnimations) == false)
				{
					// The current animation is kept if one is set; otherwise the first one is
					// applied.
					var destinationMask = CurrentAnimation == null ? AllAnimations[0] : CurrentAnimation;
					SelectMask(destinationMask, false);
				}
			}
			else
			{
				// With animations off, the animation is cleared and only the mask is re-applied.
				// If no mask is set, an empty list is applied to clear the face paint.
				CurrentAnimation = null;

				if (CurrentMask != null)
				{
					SelectMask(CurrentMask, false);
				}
				else
				{
					ApplyMasks(new List<MaskModel>());
				}
			}
		}

		private void ApplyMasks(List<MaskModel> masks)
		{
			// The existing face paint is cleared before the new list is stored and passed on. The
			// callback then receives the full replacement set rather than a change list.
			ClearMasks();
			CurrentMasks = masks;

			if (CurrentMaskChangedCallBack != null)
			{
				CurrentMaskChangedCallBack(masks);

				Log.ForContext("TAG", TAG).Information("Applying masks with maskCount " + masks.Count);
			}
		}

		private void ClearMasks()
		{
			_ApplicationManager.FacePaintManager.ClearFacePaintMask();
		}

		private bool GetAnimationSettingStatus()
		{
			// Only this flavor reads the animated-cheers setting; every other flavor treats
			// animations as off.
			if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DieHardFan)
			{
				return ApplicationManager.Instance.SettingsViewManager.AnimatedCheers;
			}
			return false;
		}


		public bool Recording
		{
			get
			{
				return _Recording;
			}

			set
			{
				_Recording = value;

				// Capture instructions are shown only when not recording and the user has not yet
				// captured both a photo and a video.
				var showCaptureInstruction = _Recording == false && ShowCaptureInstructions == true;

				if (_ViewController != null)
				{
					_ViewController.UpdateViewsForRecording(_Recording, showCaptureInstruction);
				}
			}
		}

		public bool ShowCaptureInstructions
		{
			get
			{
				// True unless both capture flags are set. For example, after a photo but no video,
				// it stays true.
				return !(PreferencesUtils.GetBoolPreference(MessengerUserCaptureImageKey) && PreferencesUtils.GetBoolPreference(MessengerUserCaptureVideoKey));
			}
		}

		public bool ShouldShowAnimatedCheersView
		{
			get
			{
				// Stored as a preference, so the value lasts across launches.
				return PreferencesUtils.GetBoolPreference(ShowAnimatedCheersViewKey);
			}

			set
			{
				PreferencesUtils.SetBoolPreference(ShowAnimatedCheersViewKey, value);
			}
		}

		public MaskModel CurrentMask
		{
			get;
			set;
		}

		public MaskModel CurrentAnimation
		{
			get;
			set;
		}

		public List<MaskModel> CurrentMasks
		{
			get;
			set;
		}

		public List<MaskModel> AllMasks
		{
			get;
			private set;
		}

		public List<MaskModel> AllAnimations
		{
			get;
			private set;
		}

		/// <summary>
		/// Set from outside this class; DoCountdown reads it on each tick to stop the countdown.
		/// </summary>
		public bool CountdownCanceled
		{
			get;
			set;
		}
	}
}
