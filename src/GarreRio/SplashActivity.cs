/*
 * Shows a start-up screen that cross-fades between two images and reveals an info panel once a
 * fade has run. A SplashViewManager from ApplicationManagerAndroid is entered in OnCreate and
 * exited in OnDestroy. It drives the screen through the ISplashViewController members: keeping the
 * screen on during downloads, showing blocking or optional dialogs, and dismissing. If the app is
 * already initialized when the activity starts, it dismisses itself at once.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    [Activity(Label = "Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/AppTheme.NoTitleBar")]
    public class SplashActivity : CameraActivity, ISplashViewController
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_splash);

            // Setup views.
            _SplashImageView = FindViewById<ImageView>(Resource.Id.splash_image_view);

            _SplashInfoContainer = FindViewById<View>(Resource.Id.splash_info_container);
            // Stays hidden until a cross-fade in CycleImage has run its full time.
            _SplashInfoContainer.Visibility = ViewStates.Gone;

            // Holds exactly two images. CycleImage indexes this array, so any index other than 0
            // or 1 throws.
            _CycleImageDrawables = new Drawable[2];

            // Initialize with an image.
            _CycleImageDrawables[0] = ContextCompat.GetDrawable(this, Resource.Drawable.testHome);
            _CycleImageDrawables[1] = ContextCompat.GetDrawable(this, Resource.Drawable.desmarket);

            // Image 0 is shown first, so calling CycleImage with index 0 before any fade returns
            // early.
            _SplashImageView.SetImageDrawable(_CycleImageDrawables[0]);

            ApplicationManagerAndroid.Instance.SplashViewManager.OnEnter(this);
        }

        public override void OnBackPressed()
        {
            // Back sends the whole task to the background instead of finishing the splash screen.
            MoveTaskToBack(true);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Handles a return to this screen after start-up has already finished.
            if (ApplicationManagerAndroid.Instance.IsInitialized)
            {
                ((ISplashViewController)this).Dismiss();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ApplicationManagerAndroid.Instance.SplashViewManager.OnExit();
        }

        #region ISplashViewController
        void ISplashViewController.ShowDownloadProgressView()
        {
            KeepScreenOn();
        }

        void ISplashViewController.HideDownloadProgressView()
        {
            ReleaseScreenOn();
        }

        void ISplashViewController.ShowMustBeConnectedMessage(String title, String message, Action okAction)
        {
            var alert = new AlertDialog.Builder(this);
            // Not cancelable, so the OK button is the only way out; it runs okAction when one is
            // given.
            alert.SetCancelable(false);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetNeutralButton(MiscUtils.Localized("OK", "ok", null), (s, e) =>
            {
                if (okAction != null)
                {
                    okAction();
                }
            });
            alert.Show();
        }

        void ISplashViewController.ShowAppActionMessage(String title, String message, Boolean allowCancel, Action okAction, Action cancelAction)
        {
            var alert = new AlertDialog.Builder(this);
            // The dialog is cancelable only when a cancel choice is offered. Without that choice,
            // a single neutral OK button is shown.
            alert.SetCancelable(allowCancel);
            alert.SetTitle(title);
            alert.SetMessage(message);
            if (allowCancel)
            {
                alert.SetPositiveButton(MiscUtils.Localized("OK", "ok", null), (s, e) =>
                {
                    if (okAction != null)
                    {
                        okAction();
                    }
                });

                alert.SetNegativeButton(MiscUtils.Localized("Cancel", "cancel", null), (s, e) =>
                {
                    if (cancelAction != null)
                    {
                        cancelAction();
                    }
                });
            }
            else
            {
                alert.SetNeutralButton(MiscUtils.Localized("OK", "ok", null), (s, e) =>
                {
                    if (okAction != null)
                    {
                        okAction();
                    }
                });
            }

            // Back or a tap outside, allowed with cancel, goes on as the Cancel button does.
            alert.Show().CancelEvent += (s, e) =>
            {
                if (cancelAction != null)
                {
                    cancelAction();
                }
            };
        }

        void ISplashViewController.ShowFatalErrorMessage(String title, String message)
        {
            var alert = new AlertDialog.Builder(this);
            alert.SetCancelable(false);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetNeutralButton(MiscUtils.Localized("OK", "ok", null), (s, e) =>
            {
                // The only button aborts the application, and the dialog cannot be closed any
                // other way.
                ApplicationManager.Instance.Abort();
            });
            alert.Show();
        }

        void ISplashViewController.Dismiss()
        {
            FinishInternalActivity();
        }

        void ISplashViewController.CycleImage(int imageIndex, int transitionTime)
        {
            // Don't retransition to the same view; after a transition the view shows its second layer
            var shown = _SplashImageView.Drawable is TransitionDrawable ? ((TransitionDrawable)_SplashImageView.Drawable).GetDrawable(1) : _SplashImageView.Drawable;
            if (shown == _CycleImageDrawables[imageIndex])
            {
                return;
            }

            // The current drawable, which may itself be a finished transition, becomes layer 0,
            // and the chosen image becomes layer 1. That is why the check above reads layer 1.
            var transition = new TransitionDrawable(new Drawable[] { _SplashImageView.Drawable, _CycleImageDrawables[imageIndex] });
            transition.CrossFadeEnabled = true;
            _SplashImageView.SetImageDrawable(transition);
            transition.StartTransition(transitionTime);

            // Hideously hack way to delay the appearance of the info after a transition has started
            new System.Threading.Tasks.Task(() =>
            {
                // Sleeps on a thread-pool thread for the fade's length in milliseconds, then shows
                // the info container on the UI thread. The early return above skips this step, so
                // repeating the index already shown does not reveal the panel.
                System.Threading.Thread.Sleep(transitionTime);
                MiscUtils.RunOnUIThread(() =>
                {
                    _SplashInfoContainer.Visibility = ViewStates.Visible;
                });
            }).Start();
        }
        #endregion
        View _SplashInfoContainer;
        ImageView _SplashImageView;
        Drawable[] _CycleImageDrawables;
    }
}
