// Stand-in for Xamarin.Auth's OAuth2Request and Response: a request made with an account's token.
// The only resource the app asks for is the user's profile ("/me"), answered from the account:
// its id and name.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
	/// <summary>
	/// Answers requests locally, unlike Xamarin.Auth, which sends them over HTTP: a missing or
	/// empty token gives 401, and anything but GET /me gives 404.
	/// </summary>
	public class Response
	{
		readonly string _Text;

		internal Response(int statusCode, string text)
		{
			StatusCode = statusCode;
			_Text = text;
		}

		public int StatusCode { get; private set; }

		public string GetResponseText()
		{
			return _Text;
		}
	}

	public class OAuth2Request
	{
		public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
		{
			Method = method;
			Url = url;
			Parameters = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
			Account = account;
		}

		public string Method { get; private set; }
		public Uri Url { get; private set; }
		public Dictionary<string, string> Parameters { get; private set; }
		public Account Account { get; set; }

		public Task<Response> GetResponseAsync()
		{
			string token;
			if (Account == null || !Account.Properties.TryGetValue("access_token", out token) || string.IsNullOrEmpty(token))
				return Task.FromResult(new Response(401, "{\"error\":{\"message\":\"An active access token must be used.\"}}"));
			if (Method != "GET" || Url.AbsolutePath.TrimEnd('/') != "/me")
				return Task.FromResult(new Response(404, "{\"error\":{\"message\":\"Unknown path components: " + Url.AbsolutePath + "\"}}"));
			string id;
			Account.Properties.TryGetValue("id", out id);
			return Task.FromResult(new Response(200, JsonConvert.SerializeObject(new Dictionary<string, string> {
				{ "id", id },
				{ "name", Account.Username },
			})));
		}
	}
}
