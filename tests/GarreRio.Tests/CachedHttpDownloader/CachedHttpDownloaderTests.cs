using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.Views;
using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.MiscUtilsXamarin;
using Xunit;
using Downloader = SelreBex.CachedHttpDownloaderXamarin.CachedHttpDownloader;

namespace GarreRio.Tests.CachedHttpDownloader
{
	/// <summary>
	/// The download rules: every request ends in a callback, the cached copy comes before the latest, a "url|key"
	/// download is kept under its key; a network picture's spinner goes when the picture does not come; the
	/// property tree lets go of a subscriber that unsubscribed.
	/// </summary>
	public class CachedHttpDownloaderTests : IDisposable
	{
		readonly LoopbackServer _Server = new LoopbackServer();
		readonly string _Name = Guid.NewGuid().ToString("N");

		public void Dispose()
		{
			_Server.Dispose();
		}

		/// <summary>The contents (null: none) of the first count callbacks, "(none)" for each that does not come within 10 s.</summary>
		static string[] Download(string url, Downloader.CachingPolicy policy, int count)
		{
			var answers = new BlockingCollection<string>();
			Downloader.DownloadUrl(url, policy, response => answers.Add(response.Content == null ? null : Encoding.UTF8.GetString(response.Content)));
			return Enumerable.Range(0, count).Select(i => answers.TryTake(out var answer, 10000) ? answer : "(none)").ToArray();
		}

		[Fact]
		public void AnAnswerWithoutContentStillEndsInACallback()
		{
			using (var noContent = new LoopbackServer("", 204))
				Assert.Equal(new string[] { null }, Download(noContent.Url + _Name, Downloader.CachingPolicy.Default, 1));
		}

		[Fact]
		public void CachedThenLatestGivesTheCachedCopyThenTheNewOne()
		{
			var url = _Server.Url + _Name;
			_Server.Answer("/" + _Name, "one");
			Assert.Equal(new[] { "one" }, Download(url, Downloader.CachingPolicy.ReturnCachedThenLatest, 1));
			Wait.Until(() => Downloader.UrlIsCached(url), 10, () => "not cached: " + url);

			_Server.Answer("/" + _Name, "two");
			Assert.Equal(new[] { "one", "two" }, Download(url, Downloader.CachingPolicy.ReturnCachedThenLatest, 2));
		}

		[Fact]
		public void ADownloadWithAKeyIsServedFromTheCacheTheNextTime()
		{
			var key = "key-" + _Name;
			_Server.Answer("/" + _Name, "mask");
			Assert.Equal(new[] { "mask" }, Download(_Server.Url + _Name + "|" + key, Downloader.CachingPolicy.Default, 1));
			Wait.Until(() => Downloader.UrlIsCached(key), 10, () => "nothing cached under " + key);

			Assert.Equal(new[] { "mask" }, Download(_Server.Url + _Name + "|" + key, Downloader.CachingPolicy.Default, 1));
			Assert.Single(_Server.Requested);
		}

		static T OnUi<T>(Func<T> work)
		{
			var result = default(T);
			var done = new ManualResetEventSlim();
			MiscUtils.RunOnUIThread(() => { result = work(); done.Set(); });
			Assert.True(done.Wait(10000), "the UI thread did not come round");
			return result;
		}

		[Fact]
		public void NetworkImageViewHidesItsSpinnerWhenNoPictureComes()
		{
			var view = OnUi(() => {
				var v = new NetworkImageView(Android.App.Application.Context);
				v.Layout(0, 0, 32, 32);
				v.Url = _Server.Url + _Name + ".png";
				return v;
			});
			// The server answers 404; the spinner was shown before the request went out.
			Assert.Equal("/" + _Name + ".png", _Server.Received.Path);
			OnUi(() => 0);
			Wait.Until(() => view.ActivityIndicator.Visibility == ViewStates.Invisible, 10, () => "the spinner stays");
		}

		sealed class Screen : ISubscriber
		{
			public void onValueChanged(string path, object value) { }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeakReference SubscribeAndUnsubscribe(PropertyTree tree)
		{
			var screen = new Screen();
			tree.Subscribe("team", screen);
			tree.Subscribe("mask", screen);
			tree.UnSubscribe(screen);
			return new WeakReference(screen);
		}

		[Fact]
		public void PropertyTreeLetsGoOfASubscriberThatUnsubscribed()
		{
			var tree = new PropertyTree();
			var screen = SubscribeAndUnsubscribe(tree);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Assert.False(screen.IsAlive);
			GC.KeepAlive(tree);
		}
	}
}
