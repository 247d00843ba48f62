/*
 * Runs the Facebook login for the app and checks the user's age before public gallery sharing.
 * Auth keeps the caller's handler, reuses the first stored Facebook account while its saved
 * expiration time lies in the future, and otherwise clears the stored accounts and shows an OAuth2
 * login UI through that handler. Once there is a valid account, the Facebook user id is fetched
 * once, kept in preferences and reported to Insights. VerifyUserAge asks for a birthday only if
 * the user has not been asked before, and it runs its callback only when the user is old enough.
 */
using System;
using Android.App;
using Xamarin.Auth;
using Android.Content;
using Xamarin.Utilities;
using Newtonsoft.Json.Linq;
using System.Linq;
using SelreBex.MiscUtilsXamarin;
using SelreBex.CommonUtils;

namespace SelreBex.DrabetixNCAAFShared
{
	public class AuthenticationManager
	{
		/// <summary>
		/// Set on each Auth call; RequestAuth and Authenticated both call it, so Auth must run
		/// before them.
		/// </summary>
		private IAuthenticationManager _Handler;
		private Context _Context = global::Android.App.Application.Context; 

		public AuthenticationManager(){}

		/// <summary>
		/// Deletes every account stored under the "Facebook" service, but the UserFacebookId
		/// preference stays as it is.
		/// </summary>
		public void Reset()
		{	
			var accounts = AccountStore.Create(_Context).FindAccountsForService("Facebook").ToList();
			accounts.ForEach(delegate(Account account) {
				AccountStore.Create(_Context).Delete(account, "Facebook");
			});
		}

		public void ExpireToken()
		{
			// Setting the expiration 100 seconds in the past makes the next Auth take the re-login
			// path.
			PreferencesUtils.SetDateTimePreference("AuthTokenExpiration", DateTime.Now.AddSeconds(-100));
		}

		public void Auth(IAuthenticationManager handler)
		{
			_Handler = handler;
			Account account = GetAccount();
			if (account != null)
			{
				DateTime expirationDate = PreferencesUtils.GetDateTimePreference("AuthTokenExpiration");
				// A result of zero or more means now is at or past the expiration, so equal times
				// also count as expired.
				if (DateTime.Compare(DateTime.Now, expirationDate) >= 0)
				{
					Reset();
					RequestAuth();
				}
				else
				{
					Authenticated(account);
				}
			}
			else
			{
				RequestAuth();
			}
		}

		private Account GetAccount()
		{
			Account account = AccountStore.Create(_Context).FindAccountsForService("Facebook").FirstOrDefault();
			return account;
		}

		private void RequestAuth()
		{
			// When offline, failure is reported at once and no login UI is shown.
			if (!ApplicationManager.Instance.Reachability.IsReachable)
			{
				_Handler.OnAuthFailed();
				return;
			}

			var auth = new OAuth2Authenticator(DrabetixNCAAFSharedConstants.Constants.FacebookAppId, string.Empty,
				new Uri("https://m.facebook.com/dialog/oauth/"), new Uri("https://www.facebook.com/connect/login_success.html"),
			null);
			auth.Completed += (sender, eventArgs) =>
			{
				// Dismiss runs first on both outcomes so the login UI closes before the handler
				// hears the result.
				_Handler.Dismiss();
				if (eventArgs.IsAuthenticated) 
				{
					AccountStore.Create(_Context).Save(eventArgs.Account, "Facebook");
					Account account = GetAccount();
					// expires_in is given in seconds; for example "3600" sets the expiration to
					// one hour from now.
					long expiresIn = long.Parse(account.Properties["expires_in"]);
					PreferencesUtils.SetDateTimePreference("AuthTokenExpiration", DateTime.Now.AddSeconds(expiresIn));
					Authenticated(eventArgs.Account);
				}
				else
				{
					_Handler.OnAuthFailed();
					Xamarin.Insights.Identify("X-Xamarin-Identify-Guest", null);
				}
			};
			
			_Handler.ShowAuthUI(auth.GetUI(_Context));
		}

		private async void Authenticated(Account account)
		{
			// After the id is cached, later logins report success without any Graph request.
			if (string.IsNullOrEmpty(UserFacebookId))
			{
				try
				{
					// Now that we're logged in, make a OAuth2 request to get the user's id.
					var request = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me"), null, account);
					Xamarin.Auth.Response response = await request.GetResponseAsync();
                    var json = JObject.Parse(response.GetResponseText());
                    var id = json["id"].ToString().Replace("\"", string.Empty);

                    // The id is saved before the name fields are read, so if a name field is
                    // missing, the id stays cached even though failure is reported.
                    UserFacebookId = id;

					var firstName = json["first_name"].ToString().Replace("\"", string.Empty);
					var lastName = json["last_name"].ToString().Replace("\"", string.Empty);
					var name = firstName + " " + lastName;

                    Xamarin.Insights.Identify(UserFacebookId, new System.Collections.Generic.Dictionary<string, string>(){
						{ "name", name }
					});

                    _Handler.OnAuthSucceeded();
				}
				catch (Exception)
				{
					_Handler.OnAuthFailed();
				}
			}
			else
			{
				_Handler.OnAuthSucceeded();
			}
		}

		public string UserFacebookId
		{
			get
			{
				return PreferencesUtils.GetStringPreference("UserFacebookId");
			}
			set
			{
				PreferencesUtils.SetStringPreference("UserFacebookId", value);
			}
		}

		/// <summary>
		/// completeCallback never runs when the user is too young; the error message is shown in
		/// its place.
		/// </summary>
		public void VerifyUserAge(IGalleryWebServiceBaseViewController viewController, GalleryManager galleryManager, Action completeCallback)
		{
			if (galleryManager.HasUserBeenPromptedForAge())
			{
				if (!galleryManager.IsUserOldEnoughToShare())
				{
					ShowMinimumAgeErrorMessage(viewController);
					return;
				}

				if (completeCallback != null)
					completeCallback();
			}
			else
			{
				viewController.PromptUserForAge(MiscUtils.Localized("Please set your birthday"), delegate(DateTime date) {

					// The chosen birthdate is stored before the age check, so it is kept even when
					// sharing is refused.
					galleryManager.UserBirthdate = date;

					if (!galleryManager.IsUserOldEnoughToShare())
					{
						ShowMinimumAgeErrorMessage(viewController);
						return;
					}

					if (completeCallback != null)
						completeCallback();
				});
			}
		}

		private void ShowMinimumAgeErrorMessage(IGalleryWebServiceBaseViewController viewController)
		{
			var message = String.Format(MiscUtils.Localized("You must be at least {0} years old to share to the public gallery."), 
				DrabetixNCAAFSharedConstants.Constants.MinimumAgeForPublicGallery);
			viewController.ShowMinimumAgeErrorMessage(MiscUtils.Localized("Error"), message);
		}
	}
}
