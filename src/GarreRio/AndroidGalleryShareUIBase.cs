/*
 * Gathers the Android dialogs, overlays and native share flow for the gallery and share screens,
 * all shown on the Activity given to the constructor. Sharing runs in steps. ShowNativeShareView
 * builds a send intent and saves whether the item is local and its media type. ShowCustomShareView
 * lists the matching apps and saves the chosen package. OnShareActivityResult later reports those
 * saved values to a view manager. The overlay helpers all use the shared AndHUD instance and
 * dismiss the current overlay first, and the upload overlay shares the _UploadFinished flag
 * between UploadStarted, UploadFinished and the cancel prompt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Java.Text;
using Java.Util;
using SelreBex.ValdaLio.Gallery;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    public class AndroidGalleryShareUIBase
    {
        /// <summary>
        /// Request code passed to StartActivityForResult when the chosen share app is started, so
        /// the host activity can tell that result apart from others.
        /// </summary>
        public const int ShareRequestCode = 1;

        /// <summary>
        /// Set false by UploadStarted and true by UploadFinished; after the user declines to
        /// cancel, the upload overlay is shown again only while this is still false.
        /// </summary>
        private bool _UploadFinished;
        /// <summary>
        /// Package of the app picked in ShowCustomShareView, later reported by
        /// OnShareActivityResult; it stays null until a pick is made.
        /// </summary>
        private string _SharePackage;
        /// <summary>
        /// Media type and locality of the last item handed to ShowNativeShareView, kept so
        /// OnShareActivityResult can report them after the share app returns.
        /// </summary>
        private GalleryMediaType _ShareMediaType;
        private bool _ShareIsLocal;

        public Activity ViewController { get; private set;  }

        private static readonly string TAG = "AndroidGalleryShareUIBase";

        public AndroidGalleryShareUIBase(Activity viewController)
        {
            ViewController = viewController;
        }


        public void ShowShareRemotelyPrompt(string title, string message, Action<ShareRemotelyResult> result, Action dismissAction)
        {
            // The title and message go through Localized with their resource keys; the fragment's
            // Yes and No buttons each call result first and then dismissAction.
            var alert = new AlertDialogFragment(ViewController, result, MiscUtilsXamarin.MiscUtils.Localized(title, "share_to_public_gallery"), MiscUtilsXamarin.MiscUtils.Localized(message, "public_gallery_share_message"), dismissAction);
            // Uses the platform FragmentManager because AlertDialogFragment derives from
            // Android.App.DialogFragment, unlike the date picker, which needs the support manager.
            alert.Show(ViewController.FragmentManager, "AlertDialogFragment");
        }

        public void ShowDeletePrompt(string title, string message, Action<bool> result)
        {
            // result gets true for Yes and false for No; closing the dialog another way, such as
            // with Back, calls neither.
            new AlertDialog.Builder(ViewController)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(MiscUtilsXamarin.MiscUtils.Localized("Yes", "yes"), (s, e) => result(true)
            )
            .SetNegativeButton(MiscUtilsXamarin.MiscUtils.Localized("No", "no"), (s, e) => result(false)).Show();
        }

        public void PromptUserForAge(string message, Action<DateTime> result)
        {
            // The picker opens on today's date and passes only the chosen date on to result.
            var df = new DatePickerDialogFragment(ViewController, DateTime.Now, (sender, e) =>
            {
                result(e.Date);
            });
            // ViewController must be a FragmentActivity for this cast; the message string becomes
            // the fragment tag and is not displayed.
            df.Show(((FragmentActivity)ViewController).SupportFragmentManager, message);
        }


        public void ShowMinimumAgeErrorMessage(string title, string message)
        {
            // The OK handler is empty, so tapping it only closes the dialog.
            new AlertDialog.Builder(ViewController)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(MiscUtilsXamarin.MiscUtils.Localized("OK", "ok"), (s, e) =>
                {
                }
            ).Show();
        }

        public void ShowAuthUI(object ui)
        {
            // ui is expected to be an Intent; the as cast yields null for any other type.
            ViewController.StartActivity(ui as Android.Content.Intent);
        }

        public void HideAuthUI()
        {
            //do nothing - force user to use UI.
        }

        #region Progress helpers

        public void ShowProgressOverlay(string message)
        {
            // Dismissing first lets a new overlay replace whatever AndHUD was showing; a progress
            // of -1 shows a spinner with no percentage.
            AndHUD.Shared.Dismiss(null);
            AndHUD.Shared.Show(ViewController, message, -1, MaskType.Black);
        }

        public void HideProgressOverlay()
        {
            AndHUD.Shared.Dismiss(null);
        }

        public void ShowToastOverlay(string message)
        {
            AndHUD.Shared.Dismiss(null);
            // The toast hides itself after one second.
            AndHUD.Shared.ShowToast(ViewController, message, MaskType.Black, TimeSpan.FromSeconds(1));
        }

        public void ShowPublicShareSuccessOverlay(string message)
        {
            AndHUD.Shared.Dismiss(null);
            // Shows the success drawable with the message and hides itself after two seconds.
            AndHUD.Shared.ShowImage(ViewController, Resource.Drawable.success, message, MaskType.Black, TimeSpan.FromSeconds(2));
        }

        #endregion

        #region Native Sharing API

        /// <summary>
        /// For local images the decoded bitmap is written out by CreateWatermarkedImage; in the Fan
        /// flavor the target becomes a temporary "watermarked.jpg", so the shared file is the
        /// watermarked copy rather than the source. A remote item is shared by its address.
        /// </summary>
        public void ShowNativeShareView(bool isLocalItem, GalleryMediaType mediaType, string filename)
        {
            // Decoded up front because CreateWatermarkedImage takes the bitmap rather than the
            // path.
            var bitmap = BitmapFactory.DecodeFile(filename);
            if (isLocalItem && mediaType == GalleryMediaType.Image)
            {
                // In other flavors filename is left unchanged, so CreateWatermarkedImage receives
                // the source path itself.
                if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DieHardFan)
                {
                    filename = FileSystemUtils.GetTemporaryDataPath() + "watermarked" + ((mediaType == GalleryMediaType.Image) ? ".jpg" : ".mp4");
                }

                ApplicationManager.Instance.RecordingManager.CreateWatermarkedImage(bitmap, filename);
            }

            // Saved now because the share result arrives later, in OnShareActivityResult, after
            // this method has returned.
            _ShareIsLocal = isLocalItem;
            _ShareMediaType = mediaType;

            Intent shareIntent = new Intent(Intent.ActionSend);
            // ClearWhenTaskReset makes the share app's activity drop out of this task when the
            // task is reset from the launcher.
            shareIntent.AddFlags(ActivityFlags.ClearWhenTaskReset);

            var mimeType = string.Empty;
            if (isLocalItem)
            {
                mimeType = mediaType == GalleryMediaType.Image ? "image/*" : "video/mp4";
                // Each local share is copied to a timestamped file in the external cache, and the
                // share target reads it through a file URI.
                var externalFilename = GetExternalCacheFilename(mediaType);
                // File.Copy here does not overwrite, and names repeat within the same second, so a
                // leftover file would make the copy throw; deleting it first avoids that.
                if (System.IO.File.Exists(externalFilename))
                    System.IO.File.Delete(externalFilename);

                // If the source is missing, or the copy fails and is logged, the intent carries no
                // stream and only the caption text is shared.
                if (System.IO.File.Exists(filename))
                {
                    try
                    {
                        System.IO.File.Copy(filename, externalFilename);
                        var fileUri = Android.Net.Uri.FromFile(new Java.IO.File(externalFilename));
                        shareIntent.PutExtra(Intent.ExtraStream, fileUri);
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.ForContext("TAG", TAG).Error("OnError {what}", e.Message);
                    }
                }

                shareIntent.PutExtra(Intent.ExtraText, ApplicationManager.Instance.ContentManager.ShareCaption);
            }
            else
            {
                // A remote item is sent as plain text: its address, a blank line, then the
                // caption.
                mimeType = "text/plain";
                shareIntent.PutExtra(Intent.ExtraText, filename + "\n\n" + ApplicationManager.Instance.ContentManager.ShareCaption);
            }

            shareIntent.SetType(mimeType);
            shareIntent.PutExtra(Intent.ExtraTitle, ApplicationManager.Instance.ContentManager.ShareCaption);
            shareIntent.PutExtra(Intent.ExtraSubject, ApplicationManager.Instance.ContentManager.ShareEmailSubject);

            // The intent is not started here; ShowCustomShareView lets the user pick an app first.
            ShowCustomShareView(shareIntent);
        }

        public void OnShareActivityResult(Android.App.Result resultCode, Android.Content.Intent data, bool isGallery)
        {
            // Both branches report the share as done with true whatever resultCode holds, and pass
            // the values saved by ShowNativeShareView and ShowCustomShareView.
            if (isGallery)
            {
                ApplicationManager.Instance.GalleryViewManager.OnUserShared(true, _ShareIsLocal, SharedFrom.GalleryNativeShare, _ShareMediaType, _SharePackage, null);
            }
            else
            {
                ApplicationManager.Instance.ShareViewManager.OnUserShared(true, _ShareIsLocal, SharedFrom.ShareNativeShare, _ShareMediaType, _SharePackage, null);

                // The flag is cleared before the success view opens, so the view shows at most
                // once until something sets the flag again.
                if (ApplicationManager.Instance.ShouldShowShareSuccess)
                {
                    ApplicationManager.Instance.ShouldShowShareSuccess = false;
                    ApplicationManager.Instance.ShareViewManager.ShowShareSuccessView();
                }
                
            }
            
            
        }


        public void EnableLocationManager(Action<Dictionary<string, string>> updateAction)
        {
            // ShowLocationServicesPrompt is handed over so the location manager can ask the user
            // to allow location access.
            ApplicationManagerAndroid.Instance.InitializeLocationManager(updateAction, ShowLocationServicesPrompt);
        }

        public void DisableLocationManager()
        {
            ApplicationManagerAndroid.Instance.DisableLocationManager();
        }

        private void ShowLocationServicesPrompt()
        {
            new AlertDialog.Builder(ViewController)
                .SetTitle(MiscUtilsXamarin.MiscUtils.Localized("Location Services Required", "enable_location_title"))
                .SetMessage(MiscUtilsXamarin.MiscUtils.Localized("To share your location to the public gallery, you need to allow location access in your device settings", "enable_location_message"))
                .SetPositiveButton(MiscUtilsXamarin.MiscUtils.Localized("Okay", "okay"), (s, e) =>
                { }).Show();
        }

        private void ShowCustomShareView(Intent intent)
        {
            var pm = ViewController.PackageManager;
            // Lists the activities that accept this intent, sorted by visible label; the index
            // picked in the dialog refers to this same list.
            var intents = pm.QueryIntentActivities(intent, PackageInfoFlags.Activities).OrderBy(a => a.LoadLabel(pm)).ToList();

            // Labels are built in the same order as intents, so adapter position i and intents[i]
            // describe the same app.
            var labels = new List<string>();
            foreach (var ri in intents)
            {
                labels.Add(ri.LoadLabel(ViewController.PackageManager));
            }

            var dialog = new AlertDialog.Builder(ViewController);
            dialog.SetTitle("Share to...");
            dialog.SetAdapter(new ShareAdapter(ViewController.ApplicationContext, intents, labels), (o, e) =>
            {
                // The chosen package is saved for OnShareActivityResult and set on the intent, so
                // Android opens that app directly instead of its own chooser.
                _SharePackage = intents[e.Which].ActivityInfo.PackageName;
                intent.SetPackage(_SharePackage);
                // Started for a result so the host activity gets a callback with ShareRequestCode
                // when the user comes back.
                ViewController.StartActivityForResult(intent, ShareRequestCode);
            });

            dialog.Create().Show();
        }

        private class ShareAdapter : ArrayAdapter<string>
        {
            private readonly IList<ResolveInfo> _Activities;
            private readonly PackageManager _PackageManager;
            /// <summary>
            /// Holder for the row bound by the current GetView call; it is reassigned on each call
            /// rather than kept per row.
            /// </summary>
            private ShareAdapter.ViewHolder _Holder;

            /// <summary>
            /// The labels only give the base adapter its item count; GetView reads the label and
            /// icon from the ResolveInfo at the same position.
            /// </summary>
            public ShareAdapter(Context context, IList<ResolveInfo> activities, IList<string> labels) : base(context, Resource.Layout.share_list_item, labels)
            {
                _Activities = activities;
                _PackageManager = context.PackageManager;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var inflator = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
                // A null convertView means no recycled row is available, so a new one is inflated;
                // otherwise the holder cached in its Tag spares the FindViewById lookups.
                if (convertView == null)
                {
                    // inflate the layout, create the holder, and set it as the convert view's tag
                    convertView = inflator.Inflate(Resource.Layout.share_list_item, null);
                    _Holder = new ViewHolder { icon = (ImageView)convertView.FindViewById(Resource.Id.image_share_icon), title = (TextView)convertView.FindViewById(Resource.Id.image_share_title) };
                    convertView.Tag = _Holder;
                }   
                else
                {
                    _Holder = (ViewHolder)convertView.Tag;
                }

                _Holder.title.Text = _Activities[position].LoadLabel(_PackageManager);
                _Holder.icon.SetImageDrawable(_Activities[position].LoadIcon(_PackageManager));
                return convertView;
            }

            /// <summary>
            /// Derives from Java.Lang.Object so it can be stored in View.Tag, which only takes Java
            /// objects.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public ImageView icon;
                public TextView title;
            }
        }

        #endregion

        #region Share/Upload progress UI

        public void UploadStarted()
        {
            // Reset before showing, so a finish reported by an earlier upload does not suppress
            // this upload's overlay.
            _UploadFinished = false;

            AndHUD.Shared.Dismiss(null);
            // Declared as null first so the lambda can refer to itself and pass itself to the
            // cancel prompt, which re-shows the overlay when the user declines.
            Action showUploadProgress = null;
            showUploadProgress = () =>
            {
                if (!_UploadFinished)
                {
                    // Indeterminate overlay with a black mask; the last callback runs when the
                    // overlay is cancelled and opens the cancel confirmation.
                    AndHUD.Shared.Show(ViewController, MiscUtilsXamarin.MiscUtils.Localized("Uploading to gallery...", "upload_to_gallery"), -1, MaskType.Black, null,
                        null, true, () =>
                        {
                            CancelUploadToPublicGallery(showUploadProgress);
                        });
                }
            };

            showUploadProgress();
        }

        public void UploadFinished()
        {
            // Only sets the flag; the overlay stays up until HideProgressOverlay or another
            // overlay call dismisses it.
            _UploadFinished = true;
        }

        private void CancelUploadToPublicGallery(Action cancelAction)
        {
            new AlertDialog.Builder(ViewController)
                .SetTitle(MiscUtilsXamarin.MiscUtils.Localized("Share", "share_post_title"))
                .SetMessage(MiscUtilsXamarin.MiscUtils.Localized("Do you want to cancel upload to the public gallery?", "cancel_upload_message"))
                .SetPositiveButton(MiscUtilsXamarin.MiscUtils.Localized("Yes", "yes"), (s, e) =>
                    {
                        // Yes asks GalleryManager to cancel, and the progress overlay is not shown
                        // again.
                        ApplicationManager.Instance.GalleryManager.CancelUploadToPublicGallery();
                    })
                .SetNegativeButton(MiscUtilsXamarin.MiscUtils.Localized("No", "no"), (s, e) =>
                    {
                        // No runs cancelAction, which shows the upload overlay again unless
                        // UploadFinished was called while the prompt was open.
                        if (cancelAction != null)
                        {
                            cancelAction();
                        }
                    }).Show();
        }

        #endregion

       
        #region Helpers

        private string GetExternalCacheFilename(GalleryMediaType mediaType)
        {
            // The stamp has one-second resolution and uses the US locale, so its digits are ASCII
            // whatever the device language.
            var timeStamp = new SimpleDateFormat("yyyyMMdd_HHmmss", Java.Util.Locale.Us).Format(new Date());

            String mediaFile;
            // Videos get a VID_ prefix and .mp4, and every other media type gets IMG_ and .jpg;
            // both go in the external cache directory.
            if (mediaType == GalleryMediaType.Video)
            {
                mediaFile = System.IO.Path.Combine(FileSystemUtils.GetExternalCacheDir(), "VID_" + timeStamp+".mp4");
            }
            else
            {
                mediaFile = System.IO.Path.Combine(FileSystemUtils.GetExternalCacheDir(), "IMG_" + timeStamp + ".jpg");
            }

            return mediaFile;
        }

        #endregion

        #region nested Fragments
        /// <summary>
        /// Wraps a DatePickerDialog in a support fragment; context, start date and listener live
        /// only in fields, so only an instance built by this constructor has them.
        /// </summary>
        private class    DatePickerDialogFragment : Android.Support.V4.App.DialogFragment
        {
            readonly Context _Context;
            readonly DateTime _Date;
            readonly EventHandler<DatePickerDialog.DateSetEventArgs> _Listener;
            public DatePickerDialogFragment(Context context, DateTime date, EventHandler<DatePickerDialog.DateSetEventArgs> listener) {
                _Context = context; _Date = date; _Listener = listener;
            }
            public override Dialog OnCreateDialog(Bundle savedInstanceState) {
                // DatePickerDialog counts months from zero while DateTime counts from one, so a
                // March date (Month 3) is passed as 2.
                return new DatePickerDialog(_Context, _Listener, _Date.Year, _Date.Month -1, _Date.Day);
            }
        }
        /// <summary>
        /// Dialog fragment with a custom layout that asks whether to share to the public gallery,
        /// with Yes and No buttons and a terms-of-service link.
        /// </summary>
        private class AlertDialogFragment : Android.App.DialogFragment
        {  
            public    const    string     TAG = "AlertDialogFragment";
            private CustomFontTextView _PublicShareConfirmationMessage;
            private CustomFontTextView _PublicShareConfirmationTermsAndCondition;
            private CustomFontButtonView _PublicShareConfirmationOkButton;
            private CustomFontButtonView _PublicShareConfirmationNoButton;
            private Action<ShareRemotelyResult> _Result;
            private Action _DismissAction;
            private string _Title;
            private string _Message;

            /// <summary>
            /// Parameterless constructor that the Android framework uses when it recreates
            /// fragments; an instance made this way has no callbacks, title or message.
            /// </summary>
            public AlertDialogFragment() : base() {}
            public AlertDialogFragment(Context context, Action<ShareRemotelyResult> result, string title, string message, Action dismissAction) : base()
            {
                _Result = result;
                _Title = title;
                _Message = message;
                _DismissAction = dismissAction;
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                // Inflates into container; the dialog from OnCreateDialog hosts the result.
                return inflater.Inflate(Resource.Layout.public_gallery_share_confirmaion, container);
            }

            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                base.OnViewCreated(view, savedInstanceState);

                _PublicShareConfirmationMessage = view.FindViewById<CustomFontTextView>(Resource.Id.publicShareConfirmationMessage);
                _PublicShareConfirmationTermsAndCondition = view.FindViewById<CustomFontTextView>(Resource.Id.publicShareConfirmationTermsAndCondition);
                _PublicShareConfirmationOkButton = view.FindViewById<CustomFontButtonView>(Resource.Id.publicShareConfirmationOkButton);
                _PublicShareConfirmationNoButton = view.FindViewById<CustomFontButtonView>(Resource.Id.publicShareConfirmationNoButton);

                _PublicShareConfirmationMessage.Text = _Message;
                _PublicShareConfirmationTermsAndCondition.Text = MiscUtilsXamarin.MiscUtils.Localized("Terms of Service", "share_terms_of_service");
                _PublicShareConfirmationOkButton.Text = MiscUtilsXamarin.MiscUtils.Localized("Yes", "yes");
                _PublicShareConfirmationNoButton.Text = MiscUtilsXamarin.MiscUtils.Localized("No", "no");
                //to underline
                _PublicShareConfirmationTermsAndCondition.PaintFlags = _PublicShareConfirmationTermsAndCondition.PaintFlags | PaintFlags.UnderlineText;

                // The terms link hands off to AboutViewManager and leaves this dialog open.
                _PublicShareConfirmationTermsAndCondition.Click += (sender, e) =>
                {
                    ApplicationManager.Instance.AboutViewManager.OnTermsOfUseButtonTapped();
                };

                // Yes and No differ only in the result passed; each then runs the dismiss action
                // and closes the dialog, with null checks because a recreated fragment has no
                // callbacks.
                _PublicShareConfirmationOkButton.Click += (sender, args) =>
                {
                    if (_Result != null)
                    {
                        _Result(ShareRemotelyResult.Yes);
                    }

                    if (_DismissAction != null)
                    {
                        _DismissAction();
                    }

                    Dismiss();
                };

                _PublicShareConfirmationNoButton.Click += (sender, args) =>
                {
                    if (_Result != null)
                    {
                        _Result(ShareRemotelyResult.No);
                    }

                    if (_DismissAction != null)
                    {
                        _DismissAction();
                    }

                    Dismiss();
                };
            }

            public override Dialog OnCreateDialog(Bundle savedInstanceState)
            {
                var dialog = base.OnCreateDialog(savedInstanceState);
                dialog.SetTitle(_Title);
                // With Back and outside touches turned off, the two buttons are the usual way out,
                // so result and dismissAction run before the dialog closes.
                Cancelable = false;
                dialog.SetCanceledOnTouchOutside(false);
                return dialog;
            }

        }

        #endregion

        
    }
}
