/*
 * A settings screen with two switches, animated cheers and share location, which mirror values
 * held by SettingsViewManager. OnCreate checks initialization, picks a light or dark background
 * from the about theme, and sets the localized labels. It then seeds each switch from the manager
 * and tints it when on, wires taps to the manager's toggle callbacks, and registers with OnEnter.
 * The manager pushes new states back through the two Update methods, which re-tint the track and
 * set Checked. The manager can also show a dialog that asks for location permission and can query
 * whether that permission is granted.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Widget;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;
using System;
using System.Runtime.CompilerServices;

namespace SelreBex.GarreRio
{
    [Activity(Theme = "@style/AppTheme.NoTitleBar", Label = "SettingsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : LiveActivity, ISettingsViewController
    {
        private Switch _ShareLocationSwitch;
        private Switch _AnimatedCheersSwitch;

        public SettingsActivity() : base()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (ApplicationManager.Instance.IsInitialized == false)
            {
                FinishInternalActivity();
                return;
            }

            SetContentView(Resource.Layout.SettingsActivity);

            // background
            AboutTheme aboutTheme = ApplicationManager.Instance.ThemeManager.AboutTheme;
            // The background uses the light color when AboutTheme.LightTheme is true and the dark
            // color otherwise.
            FindViewById(Resource.Id.settingsActivity_Background).SetBackgroundResource(aboutTheme.LightTheme ? Resource.Color.viewElementBGLight : Resource.Color.viewElementBGDark);

            //localizations
            this.FindViewById<CustomFontTextView>(Resource.Id.settingsActivity_settingsTitle).Text = MiscUtils.Localized("SETTINGS", "settings_title");
            this.FindViewById<CustomFontTextView>(Resource.Id.settingsActivity_animatedCheersTitle).Text = MiscUtils.Localized("ANIMATES CHEERS", "settings_animated_cheers");
            this.FindViewById<CustomFontTextView>(Resource.Id.settingsActivity_enableLocationTitle).Text = MiscUtils.Localized("SHOW MY LOCATION", "settings_show_location");

            _AnimatedCheersSwitch = FindViewById<Switch>(Resource.Id.settingsActivity_animatedCheersTitleSwitch);
            // The initial value is set before CheckedChange is subscribed, so seeding the switch
            // does not call the manager's toggle callback.
            _AnimatedCheersSwitch.Checked = (ApplicationManager.Instance.SettingsViewManager.AnimatedCheers);
            // Only the on state is tinted here. An off switch keeps its default track color until
            // an Update method re-tints it.
            if (_AnimatedCheersSwitch.Checked)
            {
                _AnimatedCheersSwitch.TrackDrawable.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.imColorAboutThemeHighlightColorLightInterface)), PorterDuff.Mode.Multiply);
            }

            // The handler ignores the new value and only reports that a tap happened, so the
            // manager decides the resulting state.
            _AnimatedCheersSwitch.CheckedChange += (sender, e) =>
            {
                ApplicationManager.Instance.SettingsViewManager.OnToggleAnimatedCheersButtonTapped();
            };

            _ShareLocationSwitch = FindViewById<Switch>(Resource.Id.settingsActivity_enableLocationSwitch);
            _ShareLocationSwitch.Checked = (ApplicationManager.Instance.SettingsViewManager.ShareLocation);
            if (_ShareLocationSwitch.Checked)
            {
                _ShareLocationSwitch.TrackDrawable.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.imColorAboutThemeHighlightColorLightInterface)), PorterDuff.Mode.Multiply);
            }

            _ShareLocationSwitch.CheckedChange += (sender, e) =>
            {
                ApplicationManager.Instance.SettingsViewManager.OnToggleShareLocationButtonTapped();
            };

            // Registration comes after both switches and their handlers exist, so the Update
            // methods can be called from here on.
            ApplicationManager.Instance.SettingsViewManager.OnEnter(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ApplicationManager.Instance.SettingsViewManager.OnExit();
        }

        /// <summary>
        /// A multiply filter is applied in place to the given drawable, using the highlight color
        /// when checked and the off color otherwise. The same instance is returned.
        /// </summary>
        private Drawable ToggleDrawableColor(bool isChecked, Drawable drawable)
        {
            if (isChecked)
            {
                drawable.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.imColorAboutThemeHighlightColorLightInterface)), PorterDuff.Mode.Multiply);
            }
            else
            {
                drawable.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.imListActivityOptionOffColorAndroid)), PorterDuff.Mode.Multiply);
            }

            return drawable;
        }

        //---------------------------
        // ISettingsViewController
        //---------------------------
        public void UpdateAnimateCheersPreference(bool shouldAnimate)
        {
            Drawable drawable = _AnimatedCheersSwitch.TrackDrawable;
            drawable = ToggleDrawableColor(shouldAnimate, drawable);

            // Because ToggleDrawableColor returns the same drawable, this assignment puts the
            // freshly tinted track back on the switch.
            _AnimatedCheersSwitch.TrackDrawable = drawable;
            // Setting Checked raises CheckedChange only when the value differs from the switch's
            // current state. After a tap, the switch already holds the new value.
            _AnimatedCheersSwitch.Checked = shouldAnimate;
        }

        public void UpdateShareLocationPreference(bool shareLocation)
        {
            Drawable drawable = _ShareLocationSwitch.TrackDrawable;
            drawable = ToggleDrawableColor(shareLocation, drawable);

            _ShareLocationSwitch.TrackDrawable = drawable;
            _ShareLocationSwitch.Checked = shareLocation;
        }


        public void Dismiss()
        {
            FinishInternalActivity();
        }

        public void ShowEnableLocationServicesPrompt(string title, string message, string yesButton, string noButton)
        {

            // The positive button requests location permission asynchronously with a null
            // argument. The negative button only closes the dialog.
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(yesButton, async (s, e) => { await ApplicationManagerAndroid.RequestLocationPermission(null); })
                .SetNegativeButton(noButton, (sender, e) =>
                {
                })
                .Show();

        }

        public bool LocationServicesEnabled()
        {
          // Reading Result waits synchronously on the calling thread until the permission check
          // task completes.
          return ApplicationManagerAndroid.IsLocationPermissionEnabled().Result;

        }
    }

}
