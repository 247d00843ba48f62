/*
 * Checks AppActionManager's display counting against the shared preference store, and its startup
 * fetch against a loopback server given one body and one status. The server URL is read from
 * IM_SERVER_URL while the manager is built, so FetchStartupAction sets the variable only around
 * the constructor and then restores it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using SelreBex.IMWebServicesAppActionXamarin;
using SelreBex.MiscUtilsXamarin;
using Xunit;

namespace GarreRio.Tests.IMWebServicesAppAction
{
	/// <summary>
	/// The start-up app action: fetched from the action server, shown at most maxDisplay times per
	/// action id (0 means always), with the counts kept in the "AppActionDisplays" preference.
	/// </summary>
	public class AppActionManagerTests
	{
		const string DisplaysKey = "AppActionDisplays";

		static AppActionModel Action(int maxDisplay, AppActionVerb verb = AppActionVerb.Message)
		{
			// A new identifier for each call keeps counts apart in the preference, which persists
			// across tests.
			return new AppActionModel { identifier = Guid.NewGuid().ToString("N"), text = "Hi", maxDisplay = maxDisplay, verb = verb };
		}

		[Fact]
		public void ActionIsShownUpToMaxDisplayTimesPerIdAndAlwaysWhenMaxIsZero()
		{
			var manager = new AppActionManager("Sports");
			var limited = Action(2);
			var other = Action(1);
			var unlimited = Action(0);

			// limited allows 2 displays (true, true, then false), and other allows 1.
			Assert.True(manager.ShouldRunAppAction(limited));
			Assert.True(manager.ShouldRunAppAction(other));
			Assert.True(manager.ShouldRunAppAction(limited));
			Assert.False(manager.ShouldRunAppAction(limited));
			Assert.False(manager.ShouldRunAppAction(other));
			for (int i = 0; i < 5; i++)
				Assert.True(manager.ShouldRunAppAction(unlimited));

			var counts = JsonConvert.DeserializeObject<Dictionary<string, int>>(PreferencesUtils.GetStringPreference(DisplaysKey));
			// The refused call is counted too, so three calls on limited leave 3, not 2.
			Assert.Equal(3, counts[limited.identifier]);
			Assert.Equal(5, counts[unlimited.identifier]);
		}

		[Fact]
		public void ActionWithoutIdOrVerbIsNeverShownNorCounted()
		{
			var manager = new AppActionManager("Sports");
			var noVerb = Action(0, AppActionVerb.verb_null);
			var noId = Action(0);
			noId.identifier = null;

			Assert.False(manager.ShouldRunAppAction(null));
			Assert.False(manager.ShouldRunAppAction(noId));
			Assert.False(manager.ShouldRunAppAction(noVerb));
			var stored = PreferencesUtils.GetStringPreference(DisplaysKey);
			// The stored counts may not exist yet; if they do, the refused action's id is absent.
			Assert.True(stored == null || !stored.Contains(noVerb.identifier));
		}

		[Fact]
		public void CorruptStoredCountsStartAgainFromZero()
		{
			var manager = new AppActionManager("Sports");
			var action = Action(1);
			Assert.True(manager.ShouldRunAppAction(action));
			Assert.False(manager.ShouldRunAppAction(action));

			// Unreadable counts are treated as empty, so an action already at its limit of 1 is
			// shown once more and then refused again.
			PreferencesUtils.SetStringPreference(DisplaysKey, "{not json");
			Assert.True(manager.ShouldRunAppAction(action));
			Assert.False(manager.ShouldRunAppAction(action));
		}

		static AppActionModel FetchStartupAction(LoopbackServer server)
		{
			var previous = Environment.GetEnvironmentVariable("IM_SERVER_URL");
			Environment.SetEnvironmentVariable("IM_SERVER_URL", server.Url);
			AppActionManager manager;
			try {
				manager = new AppActionManager("Sports");
			} finally {
				Environment.SetEnvironmentVariable("IM_SERVER_URL", previous);
			}
			AppActionModel received = null;
			using (var done = new ManualResetEventSlim(false)) {
				// The callback may arrive on another thread, and the test waits up to 20 seconds
				// for it.
				manager.GetStartupAppAction(model => {
					received = model;
					done.Set();
				});
				Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no callback");
			}
			return received;
		}

		[Fact]
		public void StartupActionIsFetchedForTheBrandLocationAndPlatform()
		{
			using (var server = new LoopbackServer("{\"_id\":\"a1\",\"text\":\"New masks!\",\"allowCancel\":true,\"okAction\":\"https://example.org/x\",\"maxDisplay\":3,\"verb\":\"Message\"}")) {
				var model = FetchStartupAction(server);

				// The brand "Sports" appears lower-cased in the path, followed by location, locale
				// and platform in the query.
				Assert.Equal("/api/action/v1/sports?location=startup&locale=en-US&platform=android", server.Received.RawUrl);
				// The JSON's _id is read into identifier.
				Assert.Equal("a1", model.identifier);
				Assert.Equal(AppActionVerb.Message, model.verb);
				Assert.Equal(3, model.maxDisplay);
				Assert.True(model.allowCancel);
			}
		}

		[Fact]
		public void FailedOrUnreadableStartupActionGivesNull()
		{
			// A 404 and a truncated body both give null in the callback rather than an exception.
			using (var server = new LoopbackServer("not found", 404))
				Assert.Null(FetchStartupAction(server));
			using (var server = new LoopbackServer("{\"_id\":"))
				Assert.Null(FetchStartupAction(server));
		}
	}
}
