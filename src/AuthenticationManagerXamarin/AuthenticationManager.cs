/*
 * Runs a Facebook sign-in through Xamarin.Auth's OAuth2 flow and gates the user by a stored
 * birthdate. Signed-in accounts live in the AccountStore under the service "Facebook". The token
 * expiration, the Facebook user id and the birthdate are kept in preferences, so they survive
 * restarts. Auth stores the caller's IAuthenticator, then either reuses an unexpired stored
 * account or clears the store and shows the OAuth UI. After sign-in it asks the Graph API for the
 * user id once, and then reports success or failure through that handler. VerifyUserAge prompts
 * for a birthdate only until one is saved.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Preferences;
using Android.Runtime;
using Xamarin.Auth;
using Newtonsoft.Json.Linq;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.AuthenticationManagerXamarin
{
    public class AuthenticationManager
    {
        /// <summary>
        /// Set by each Auth call and used by the later OAuth and Graph callbacks, so Auth must run
        /// before any of them; a new Auth call redirects results still pending from an older flow.
        /// </summary>
        IAuthenticator _Handler;

        readonly string _FacebookAppId;
        readonly bool _RequiresAgeVerification;
        readonly int _MinimumAgeRequired;

        const string UserBirthdateKey = "UserBirthdate";
        /// <summary>
        /// DateTime.MaxValue marks a birthdate that was never entered. HasUserBeenPromptedForAge
        /// relies on this marker, and IsUserOldEnough fails on it.
        /// </summary>
        DateTime _UserBirthdate;
        Context _Context = Android.App.Application.Context;

        public AuthenticationManager (string facebookAppId, bool requiresAgeVerification, int minimumAgeRequired)
        {
            _FacebookAppId = facebookAppId;
            _RequiresAgeVerification = requiresAgeVerification;
            _MinimumAgeRequired = minimumAgeRequired;

            // A missing preference yields MaxValue, which means the user has not yet been asked.
            _UserBirthdate = PreferencesUtils.GetDateTimePreference(UserBirthdateKey, DateTime.MaxValue);
        }

        /// <summary>
        /// Only the account store is cleared. The saved Facebook id and the expiration preference
        /// are left as they are, so a later Authenticated call skips the Graph request.
        /// </summary>
        public void Reset()
        {
            // The list is built in full before any account is deleted, so the store is not
            // enumerated while it changes.
            var accounts = AccountStore.Create(this._Context)
                .FindAccountsForService("Facebook").ToList();

            accounts.ForEach(account => AccountStore.Create(this._Context)
                .Delete(account, "Facebook"));
        }

        const string AuthTokenExpirationKey = "AuthTokenExpiration";
        /// <summary>
        /// Writes a time 100 seconds in the past, so the next Auth finds the token expired, resets
        /// and asks for a new login.
        /// </summary>
        public void ExpireToken()
        {
            PreferencesUtils.SetDateTimePreference(AuthTokenExpirationKey, DateTime.Now.AddSeconds(-100));
        }

        public void Auth(IAuthenticator handler)
        {
            _Handler = handler;
            var userAccount = GetAccount();
            if (userAccount != null)
            {
                // With no stored value the default is DateTime.MinValue, and Now is never before
                // it, so a missing expiration counts as expired.
                var tokenExpiration = PreferencesUtils.GetDateTimePreference(AuthTokenExpirationKey, default(DateTime));
                // A result of zero or more means the expiry moment has been reached. A token due
                // at exactly Now is therefore treated as expired.
                if (DateTime.Compare(DateTime.Now, tokenExpiration) >= 0)
                {
                    // Reset comes before the new request, so GetAccount in the completion handler
                    // returns the newly saved account and not an old one.
                    Reset();
                    RequestAuth();
                    return;
                }

                Authenticated (userAccount);
            }
            else
            {
                RequestAuth();
            }
        }

        private Account GetAccount()
        {
            var accounts = AccountStore.Create(this._Context)
                .FindAccountsForService("Facebook").ToList();

            // Only the first stored account is used. With none stored this returns null, which
            // sends Auth into RequestAuth.
            var account = accounts.FirstOrDefault();
            return account;
        }

        private void RequestAuth()
        {
            // No extra permissions are named in the scope.
            var scope = string.Empty;
            var authenticator = new OAuth2Authenticator(
                clientId: _FacebookAppId,
                scope: scope,
                authorizeUrl: new Uri("https://m.facebook.com/dialog/oauth/"),
                redirectUrl: new Uri("https://www.facebook.com/connect/login_success.html"));

            // Completed fires for both success and failure, and the handler is told to dismiss its
            // UI in either case before the result is reported.
            authenticator.Completed += (sender, eventArgs) => {
                _Handler.Dismiss();

                if (eventArgs.IsAuthenticated) {
                    AccountStore.Create (this._Context).Save (eventArgs.Account, "Facebook");
                    var account = GetAccount ();
                    // expires_in is a count of seconds, turned here into an absolute time. For
                    // example, "3600" stores a time one hour after the moment of sign-in.
                    var expiration = long.Parse (account.Properties ["expires_in"]);
                    PreferencesUtils.SetDateTimePreference(AuthTokenExpirationKey, DateTime.Now.AddSeconds(expiration));

                    Authenticated (eventArgs.Account);
                } else {
                    _Handler.OnAuthFailed();
                }
            };

            // GetUI returns a platform object. AppInfoSettingsFragment starts it as an Intent.
            _Handler.ShowAuthUI(authenticator.GetUI(this._Context));
        }

        /// <summary>
        /// The method is async void, so callers do not wait for it and its result reaches them only
        /// through the handler. Once a Facebook id is saved, no network call is made.
        /// </summary>
        private async void Authenticated(Account account)
        {
            if(!String.IsNullOrEmpty(this.UserFacebookId)){
                _Handler.OnAuthSucceeded();
                return;
            }

            // GET /me is signed with the account's token by OAuth2Request.
            var request = new OAuth2Request ("GET", new Uri ("https://graph.facebook.com/me"), null, account);
            try {
                var response = await request.GetResponseAsync ();
                var obj = JObject.Parse (response.GetResponseText ());
                // Any double quotes are removed from the id text before it is stored.
                var userId = obj ["id"].ToString().Replace("\"", String.Empty);
                this.UserFacebookId = userId;
                _Handler.OnAuthSucceeded ();
            } catch {
                _Handler.OnAuthFailed ();
            }
        }

        /// <summary>
        /// completeCallback runs only when the user is old enough; otherwise the error message is
        /// shown and the callback is never called. When age verification is off, the callback runs
        /// at once.
        /// </summary>
        public void VerifyUserAge(IAgeVerificationView viewController, Action completeCallback)
        {
            if (HasUserBeenPromptedForAge())
            {
                if (!IsUserOldEnough())
                {
                    ShowMinimumAgeErrorMessage(viewController);
                    return;
                }

                if (completeCallback != null)
                {
                    completeCallback();
                }
            }
            else
            {
                viewController.PromptUserForAge("Please set your birthday".Localized("please_set_birthday"),
                    date =>
                    {
                        // The setter saves the date to preferences, so later calls skip the
                        // prompt.
                        this.UserBirthdate = date;

                        if (!IsUserOldEnough())
                        {
                            ShowMinimumAgeErrorMessage(viewController);
                            return;
                        }

                        if (completeCallback != null)
                        {
                            completeCallback();
                        }
                    });
            }
        }

        const string UserFacebookIdKey = "UserFacebookId";
        /// <summary>
        /// Returns null until an id has been saved. Because it is backed by preferences, it
        /// outlives the manager instance.
        /// </summary>
        public string UserFacebookId {
            get {
                return PreferencesUtils.GetStringPreference(UserFacebookIdKey, null);
            }
            set {
                PreferencesUtils.SetStringPreference(UserFacebookIdKey, value);
            }
        }

        void ShowMinimumAgeErrorMessage(IAgeVerificationView viewController)
        {
            // The localized template receives the minimum age. A minimum of 13, for example, gives
            // "You must be at least 13 years old…".
            var message = string.Format("You must be at least {0} years old to share to the public gallery.".Localized("age_check_failed_message"), _MinimumAgeRequired);

            viewController.ShowMinimumAgeErrorMessage("Error".Localized("error"), message);
        }

        public DateTime UserBirthdate { 
            get {
                return _UserBirthdate;
            }
            set {
                _UserBirthdate = value;
                PreferencesUtils.SetDateTimePreference(UserBirthdateKey, _UserBirthdate);
            }
        }
        public bool HasUserBeenPromptedForAge()
        {
            // True whenever verification is off. Otherwise, true once the birthdate differs from
            // the MaxValue marker.
            return (!_RequiresAgeVerification || UserBirthdate != DateTime.MaxValue);
        }

        /// <summary>
        /// Example: with a minimum of 18, a birthdate exactly 18 years before today passes, and one
        /// a day later fails. An unset MaxValue birthdate always fails while verification is on.
        /// </summary>
        public bool IsUserOldEnough()
        {
            // Old enough once the birthday that reaches the minimum age has come.
            return(!_RequiresAgeVerification || UserBirthdate.Date <= DateTime.Today.AddYears(-_MinimumAgeRequired));
        }
    }
}
