using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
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

		/// <summary>An HTTP server on 127.0.0.1 that answers 200 and keeps each request it gets.</summary>
		sealed class PushRegistry : IDisposable
		{
			readonly HttpListener _Listener = new HttpListener();
			readonly BlockingCollection<Sent> _Requests = new BlockingCollection<Sent>();

			public sealed class Sent
			{
				public string Method;
				public string Path;
				public string Authorization;
				public JsonObject Body;
			}

			public PushRegistry()
			{
				var socket = new TcpListener(IPAddress.Loopback, 0);
				socket.Start();
				var port = ((IPEndPoint)socket.LocalEndpoint).Port;
				socket.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				_Listener.Prefixes.Add(Url);
				_Listener.Start();
				Task.Run(async () => {
					while (_Listener.IsListening) {
						HttpListenerContext context;
						try {
							context = await _Listener.GetContextAsync();
						} catch (Exception) {
							return;
						}
						string body;
						using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
							body = reader.ReadToEnd();
						_Requests.Add(new Sent {
							Method = context.Request.HttpMethod,
							Path = context.Request.Url.AbsolutePath,
							Authorization = context.Request.Headers["authorization"],
							Body = JsonNode.Parse(body) as JsonObject,
						});
						context.Response.StatusCode = 200;
						context.Response.Close();
					}
				});
			}

			public string Url { get; private set; }

			/// <summary>The next request, or null when none comes within the wait.</summary>
			public Sent Next(TimeSpan wait)
			{
				Sent sent;
				return _Requests.TryTake(out sent, wait) ? sent : null;
			}

			public void Dispose()
			{
				_Listener.Close();
			}
		}

		static RemoteNotificationManagerAndroid Manager(PushRegistry registry)
		{
			return new RemoteNotificationManagerAndroid("GCM_SENDER", "2.0.19", 0, KeyId, Secret,
				registry.Url + "api/devices/v1/register");
		}

		static void StoreToken(string token)
		{
			PreferencesUtils.SetStringPreference(IRemoteNotificationManager.RemoteNotificationDeviceTokenKey, token);
		}

		[Fact]
		public void StoredTokenIsSentWithTheCollectedProperties()
		{
			using (var registry = new PushRegistry()) {
				StoreToken("device-token-1");
				var manager = Manager(registry);
				manager.AddCustomProperty("teamId", "8");
				manager.AddCustomProperty("league", "NCAAF");
				manager.AddCustomProperty("teamId", "12");

				manager.UploadDeviceToken();

				var sent = registry.Next(TimeSpan.FromSeconds(10));
				Assert.NotNull(sent);
				Assert.Equal("POST", sent.Method);
				Assert.Equal("/api/devices/v1/register/android", sent.Path);
				Assert.StartsWith("IM " + KeyId + ":", sent.Authorization);
				Assert.Equal("device-token-1", (string)sent.Body["token"]);
				Assert.Equal("android", (string)sent.Body["platform"]);
				Assert.Equal("2.0.19", (string)sent.Body["appVersion"]);
				var properties = (JsonObject)sent.Body["properties"];
				Assert.Equal(2, properties.Count);
				Assert.Equal("12", (string)properties["teamId"]);
				Assert.Equal("NCAAF", (string)properties["league"]);
			}
		}

		[Fact]
		public void NothingIsSentUntilATokenIsStored()
		{
			using (var registry = new PushRegistry()) {
				StoreToken(null);
				var manager = Manager(registry);
				manager.AddCustomProperty("teamId", "12");

				manager.UploadDeviceToken();
				Assert.Null(registry.Next(TimeSpan.FromSeconds(2)));

				// The registration service stores the token later; the next upload reads it then.
				StoreToken("device-token-2");
				manager.UploadDeviceToken();
				var sent = registry.Next(TimeSpan.FromSeconds(10));
				Assert.NotNull(sent);
				Assert.Equal("device-token-2", (string)sent.Body["token"]);
				Assert.Equal("12", (string)sent.Body["properties"]["teamId"]);
			}
		}
	}
}
