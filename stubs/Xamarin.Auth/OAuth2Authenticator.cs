// Stand-in for Xamarin.Auth's OAuth2Authenticator (implicit flow) and its sign-in screen. The
// screen is an activity the app starts with the Intent from GetUI; when it is shown, the device's
// user is signed in at once and Completed fires with their account. Who that user is comes from
// the device setting {device data}/accounts/signin.json ({"username", "id", "expires_in"}),
// written with a new user at the first sign-in when missing. Each sign-in gets a new token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account)
		{
			Account = account;
		}

		public bool IsAuthenticated { get { return Account != null; } }

		public Account Account { get; private set; }
	}

	public class OAuth2Authenticator
	{
		const string StateKey = "StateKey";
		static readonly Dictionary<string, OAuth2Authenticator> _Pending = new Dictionary<string, OAuth2Authenticator>();

		public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
		{
			ClientId = clientId;
			Scope = scope;
			AuthorizeUrl = authorizeUrl;
			RedirectUrl = redirectUrl;
		}

		public string ClientId { get; private set; }
		public string Scope { get; private set; }
		public Uri AuthorizeUrl { get; private set; }
		public Uri RedirectUrl { get; private set; }

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

		/// <summary>The sign-in screen: an Intent for WebAuthenticatorActivity, tied to this authenticator.</summary>
		public object GetUI(Context context)
		{
			var key = Guid.NewGuid().ToString("N");
			lock (_Pending)
				_Pending[key] = this;
			var intent = new Intent(context, typeof(WebAuthenticatorActivity));
			intent.PutExtra(StateKey, key);
			return intent;
		}

		internal static OAuth2Authenticator Take(Intent intent)
		{
			var key = intent == null ? null : intent.GetStringExtra(StateKey);
			if (key == null)
				return null;
			lock (_Pending) {
				OAuth2Authenticator authenticator;
				if (_Pending.TryGetValue(key, out authenticator))
					_Pending.Remove(key);
				return authenticator;
			}
		}

		class SignInSetting
		{
			public string username;
			public string id;
			public long? expires_in;
		}

		/// <summary>The device user's account with a new access token.</summary>
		internal Account SignIn()
		{
			var dir = Path.Combine(Application.DeviceDataDir, "accounts");
			var path = Path.Combine(dir, "signin.json");
			SignInSetting setting;
			if (File.Exists(path)) {
				setting = JsonConvert.DeserializeObject<SignInSetting>(File.ReadAllText(path));
			} else {
				var id = BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8), 0) % 1000000000000000UL;
				setting = new SignInSetting { username = "user" + id, id = id.ToString() };
				Directory.CreateDirectory(dir);
				File.WriteAllText(path, JsonConvert.SerializeObject(setting));
			}
			var account = new Account(setting.username);
			account.Properties["access_token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
			// Long-lived tokens last 60 days unless the setting says otherwise.
			account.Properties["expires_in"] = (setting.expires_in ?? 5184000L).ToString();
			account.Properties["id"] = setting.id;
			return account;
		}

		internal void OnCompleted(Account account)
		{
			Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
		}
	}

	/// <summary>The sign-in screen. Shown, it signs the device user in, reports it and closes.</summary>
	public class WebAuthenticatorActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var authenticator = OAuth2Authenticator.Take(Intent);
			if (authenticator == null)
				return;
			new Handler(Looper.MainLooper).Post(() => {
				authenticator.OnCompleted(authenticator.SignIn());
				Finish();
			});
		}
	}
}
