/*
 * Shows an about screen. OnCreate fills the version, body text and logo from the
 * ApplicationManager singleton, styles the screen from the about theme, and sends each button tap
 * to AboutViewManager. At the end of OnCreate the activity passes itself to that manager through
 * OnEnter. The manager then calls back through the explicit IAboutViewController members to show
 * the store rating prompt, compose an e-mail, show or clear a progress HUD, show an alert or close
 * the screen. OnDestroy reports OnExit.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using Android.Widget;
using Android.Graphics;
using System.Text;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using AndroidHUD;
using Android.Net;
using Android.Content;
using AuditApp.Android;
using AuditApp.Common;

namespace SelreBex.GarreRio
{
    /// <summary>
    /// The screen has no title bar and is locked to portrait.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.NoTitleBar", Label="AboutActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AboutActivity : LiveActivity, IAboutViewController
    {
		public AboutActivity() {
		}

		protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			// This guard runs before SetContentView. If the shared manager is not ready, the
			// activity finishes with no layout, and none of the view lookups or OnEnter below run.
			if (!ApplicationManager.Instance.IsInitialized) {
				FinishInternalActivity();
				return;
			}

            SetContentView(Resource.Layout.about);

            FindViewById<TextView>(Resource.Id.about_text_version).Text =
                MiscUtils.Localized("VERSION", "about_version") + " " + ApplicationManager.Instance.AppVersion;

            FindViewById<TextView>(Resource.Id.about_text_body).Text =
				ApplicationManager.Instance.ContentManager.AppStrings.aboutBodyText;

            // Each handler reads ApplicationManager.Instance when it fires, not when it is wired.
            // The manager decides what each tap does and may call back through the interface
            // methods below.
            FindViewById(Resource.Id.about_button_visit).Click += (sender, e) => { ApplicationManager.Instance.AboutViewManager.OnVisitUsButtonTapped(); };
            FindViewById(Resource.Id.about_button_recommend).Click += (sender, e) => { ApplicationManager.Instance.AboutViewManager.OnTellFriendButtonTapped(); };
            FindViewById(Resource.Id.about_button_rate).Click += (sender, e) => { ApplicationManager.Instance.AboutViewManager.OnRateButtonTapped(); };
            FindViewById(Resource.Id.about_button_privacy_policy).Click += (sender, e) => { ApplicationManager.Instance.AboutViewManager.OnPrivacyPolicyButtonTapped(); };
            FindViewById(Resource.Id.about_button_term_of_use).Click += (sender, e) => { ApplicationManager.Instance.AboutViewManager.OnTermsOfUseButtonTapped(); };
            FindViewById(Resource.Id.about_button_imark_privacy_policy).Click += (sender, e) => { ApplicationManager.Instance.AboutViewManager.OnSelreBexPrivacyPolicyButtonTapped(); };
            // These three entries are styled as underlined text links. OR-ing the flag keeps any
            // paint flags already set.
            FindViewById<TextView>(Resource.Id.about_button_privacy_policy).PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;
            FindViewById<TextView>(Resource.Id.about_button_term_of_use).PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;
            FindViewById<TextView>(Resource.Id.about_button_imark_privacy_policy).PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;

            // The development flavor hides both logo text lines. The theming below still sets
            // their text, font and size, but they stay Gone.
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DrabetixDevelopment)
            {
                FindViewById(Resource.Id.logoLine1).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.logoLine2).Visibility = ViewStates.Gone;
            }

            // LightTheme picks dark artwork on a yellow gradient. Otherwise the screen uses light
            // artwork on a black gradient. The one Color built from the theme's RGBA parts is
            // reused for the logo lines, the version label and the body text.
            var theme = ApplicationManager.Instance.ThemeManager.AboutTheme;

            // Get our text color
            var color = new Color(theme.TextColor.R, theme.TextColor.G, theme.TextColor.B, theme.TextColor.A);

            // Set the background
            FindViewById(Resource.Id.about_header).SetBackgroundResource((theme.LightTheme ? Resource.Drawable.bg_yellow_gradient : Resource.Drawable.bg_black_gradient));

            // Set up the logo for this flavor
			FindViewById<CustomFontTextView>(Resource.Id.logoLine1).Text = ApplicationManager.Instance.ContentManager.AppStrings.logoLine1;
            // SetFont and the point size come from the theme. The size is applied in
            // scale-independent pixels, so it follows the user's font scale.
            FindViewById<CustomFontTextView>(Resource.Id.logoLine1).SetFont(theme.LogoLine1FontName);
            FindViewById<CustomFontTextView>(Resource.Id.logoLine1).SetTextColor(color);
            FindViewById<CustomFontTextView>(Resource.Id.logoLine1).SetTextSize(Android.Util.ComplexUnitType.Sp, theme.LogoLine1PointSize);

			FindViewById<CustomFontTextView>(Resource.Id.logoLine2).Text = ApplicationManager.Instance.ContentManager.AppStrings.logoLine2;
            FindViewById<CustomFontTextView>(Resource.Id.logoLine2).SetFont(theme.LogoLine2FontName);
            FindViewById<CustomFontTextView>(Resource.Id.logoLine2).SetTextColor(color);
            FindViewById<CustomFontTextView>(Resource.Id.logoLine2).SetTextSize(Android.Util.ComplexUnitType.Sp, theme.LogoLine2PointSize);

            // The header logo follows the same LightTheme rule: black on the light theme, white
            // otherwise.
            FindViewById<ImageView>(Resource.Id.header_image).SetImageResource(theme.LightTheme ? Resource.Drawable.logo_black : Resource.Drawable.logo_white);

            // Text color
            FindViewById<TextView>(Resource.Id.about_version_title).SetTextColor(color);
            FindViewById<TextView>(Resource.Id.about_text_version).SetTextColor(color);
            FindViewById<TextView>(Resource.Id.about_text_body).SetTextColor(color);

            // The icon goes in the top slot (the second argument), so it sits above the button
            // label. Zeros leave the other slots empty.
            FindViewById<Button>(Resource.Id.about_button_visit).SetCompoundDrawablesWithIntrinsicBounds(0, theme.LightTheme ? Resource.Drawable.card_visit_black : Resource.Drawable.card_visit_white, 0, 0);
            FindViewById<Button>(Resource.Id.about_button_recommend).SetCompoundDrawablesWithIntrinsicBounds(0, theme.LightTheme ? Resource.Drawable.card_recommend_black : Resource.Drawable.card_recommend_white, 0, 0);
            FindViewById<Button>(Resource.Id.about_button_rate).SetCompoundDrawablesWithIntrinsicBounds(0, theme.LightTheme ? Resource.Drawable.card_rate_black : Resource.Drawable.card_rate_white, 0, 0);

			// This is called last, so the manager only gets the activity after every view is
			// filled and wired.
			ApplicationManager.Instance.AboutViewManager.OnEnter (this);
        }

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			// This runs even when OnCreate returned early through the initialization guard and
			// OnEnter was never called.
			ApplicationManager.Instance.AboutViewManager.OnExit ();
		}

        #region IAboutViewController implementation

        /// <summary>
        /// AndroidPlaystoreAudit shows its rating prompt over this activity.
        /// </summary>
        void IAboutViewController.LaunchRateApp()
        {
            AndroidPlaystoreAudit.Instance.ShowPrompt(this);
        }

        void IAboutViewController.LaunchTellFriend(String subject, String body)
        {
            // HTML line breaks become newlines, because the mail body is sent as plain text.
            body = body != null ? body.Replace("<br>", "\n") : null;
            // The body is appended only when a subject is given. For example, subject "Hi" and
            // body "a<br>b" give "mailto:?subject=Hi&body=a%0Ab". A null subject leaves just
            // "mailto:".
            var uri = new StringBuilder("mailto:");
            if (subject != null)
            {
                uri.Append("?subject=" + Android.Net.Uri.Encode(subject));
                if (body != null) {
                    uri.Append("&body=" + Android.Net.Uri.Encode(body));
                }
            }
            var data = Android.Net.Uri.Parse(uri.ToString());
            // ActionSendto with a mailto URI targets e-mail apps. The chooser titled "Email" lets
            // the user pick one.
            var sendIntent = new Intent(Intent.ActionSendto, data);
            StartActivity(Intent.CreateChooser(sendIntent, "Email"));
        }

        void IAboutViewController.ClearProgress()
        {
            // This dismisses the shared AndHUD overlay that ShowProgress put over this activity.
            AndHUD.Shared.Dismiss(this);
        }

        void IAboutViewController.ShowProgress()
        {
            AndHUD.Shared.Show(this);
        }

        void IAboutViewController.ShowAlertMessage(String title, String message)
        {
            // The dialog cannot be cancelled with Back or an outside tap. It closes only through
            // the OK button, whose null handler just dismisses it.
            new AlertDialog.Builder(this)
                .SetCancelable(false)
                .SetTitle(title)
                .SetMessage(message)
                .SetNeutralButton(MiscUtils.Localized("OK", "ok"), (EventHandler<DialogClickEventArgs>)null)
                .Show();
        }

        void IAboutViewController.Dismiss()
        {
            FinishInternalActivity();
        }

        #endregion
    }
}
