/*
 * Tests RemoteNotificationManagerAndroid against a loopback server standing in for the push
 * registry. The token is placed in the preferences under the manager's token key, properties are
 * added, and the request from UploadDeviceToken is captured and parsed. The manager reads the
 * token at upload time and keeps its properties between uploads.
 */
using System;
using System.Text;
using System.Text.Json.Nodes;
using SelreBex.MiscUtilsXamarin;
using SelreBex.RemoteNotificationManagerXamarin;
using Xunit;

namespace GarreRio.Tests.Push
{
	/// <summary>
	/// The push registry learns the device's token from UploadDeviceToken: the token the registration
	/// service stored, with the properties collected by AddCustomProperty, in a signed JSON POST.
	/// </summary>
	public class RemoteNotificationManagerAndroidTests
	{
		const string KeyId = "NCAAF";
		const string Secret = "test-shared-secret";

		static RemoteNotificationManagerAndroid Manager(LoopbackServer registry)
		{
			// The registry URL is the loopback server's, so every upload ends up in
			// registry.Received.
			return new RemoteNotificationManagerAndroid("GCM_SENDER", "2.0.19", 0, KeyId, Secret,
				registry.Url + "api/devices/v1/register");
		}

		static JsonObject Json(LoopbackServer.SentRequest sent)
		{
			return (JsonObject)JsonNode.Parse(Encoding.UTF8.GetString(sent.Body));
		}

		static void StoreToken(string token)
		{
			PreferencesUtils.SetStringPreference(IRemoteNotificationManager.RemoteNotificationDeviceTokenKey, token);
		}

		[Fact]
		public void StoredTokenIsSentWithTheCollectedProperties()
		{
			using (var registry = new LoopbackServer("")) {
				StoreToken("device-token-1");
				var manager = Manager(registry);
				manager.AddCustomProperty("teamId", "8");
				manager.AddCustomProperty("league", "NCAAF");
				// A second value for the same key replaces the first, so two properties remain,
				// with teamId "12".
				manager.AddCustomProperty("teamId", "12");

				manager.UploadDeviceToken();

				var sent = registry.Received;
				var body = Json(sent);
				Assert.Equal("POST", sent.Method);
				// The platform name is appended to the register URL as a path segment.
				Assert.Equal("/api/devices/v1/register/android", sent.Path);
				Assert.StartsWith("IM " + KeyId + ":", sent.Headers["authorization"]);
				Assert.Equal("device-token-1", (string)body["token"]);
				Assert.Equal("android", (string)body["platform"]);
				Assert.Equal("2.0.19", (string)body["appVersion"]);
				var properties = (JsonObject)body["properties"];
				Assert.Equal(2, properties.Count);
				Assert.Equal("12", (string)properties["teamId"]);
				Assert.Equal("NCAAF", (string)properties["league"]);
			}
		}

		[Fact]
		public void NothingIsSentUntilATokenIsStored()
		{
			using (var registry = new LoopbackServer("")) {
				StoreToken(null);
				var manager = Manager(registry);
				manager.AddCustomProperty("teamId", "12");

				manager.UploadDeviceToken();
				// Next returns null when nothing arrives within two seconds, which shows that the
				// upload without a token sent nothing.
				Assert.Null(registry.Next(TimeSpan.FromSeconds(2)));

				// The registration service stores the token later; the next upload reads it then.
				StoreToken("device-token-2");
				manager.UploadDeviceToken();
				var body = Json(registry.Received);
				Assert.Equal("device-token-2", (string)body["token"]);
				// The property added before the first, tokenless upload is still sent.
				Assert.Equal("12", (string)body["properties"]["teamId"]);
			}
		}
	}
}
