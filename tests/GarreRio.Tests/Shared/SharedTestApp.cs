using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.ValdaLio.Content;
using SelreBex.RemoteNotificationManagerXamarin;
using Xunit;

namespace GarreRio.Tests.Shared
{
	/// <summary>The shared layer keeps its state in ApplicationManager.Instance, so these tests run one at a time.</summary>
	[CollectionDefinition("SharedApp", DisableParallelization = true)]
	public class SharedAppCollection
	{
	}

	/// <summary>The smallest platform app: a content manager and no push, camera, engine or analytics.</summary>
	sealed class TestApp : ApplicationManager
	{
		/// <summary>What the background start-up throws (null: it succeeds).</summary>
		public Exception InitFailure = new Exception("no network here");

		/// <summary>A team of the SEC conference (a new one unless given), listed in it.</summary>
		public static TeamModel Team(string code, ConferenceModel conference = null)
		{
			conference = conference ?? new ConferenceModel { code = "SEC", teams = new List<TeamModel>() };
			var team = new TeamModel { id = code + "-id", code = code, school = code + " U", name = code, conference = conference };
			conference.teams.Add(team);
			return team;
		}

		public TestApp()
		{
			RemoteNotificationManager = new NoPush();
			InitializeContentManager();
		}

		protected override void BackgroundInit()
		{
			if (InitFailure != null)
				throw InitFailure;
		}

		/// <summary>The authentication and gallery managers, without the engine.</summary>
		public override void InitializeFacePaintManager() { }

		public override string AppVersion { get { return "2.0.19"; } }
		public override string AppVersionShort { get { return "2.0"; } }
		public override string AppVersionFull { get { return "2.0.19.1279"; } }
		public override void InitializeAnalytics() { }
		public override void InitializeDeepLinkingHandler() { }
		public override void InitializeViews() { }
		public override void InitializeCaptureManager() { }
		public override void InitializeRecordingManager() { }
		public override void InitializeProductManager() { }
		public override void InitializeFacebookMessenger() { }
		public override void InitializeRemoteNotificationManager() { }
		public override string GetTrackingModel() { return null; }
		public override void Abort() { }
		protected override void OptimizeIfRunningOnSlowDevice() { }

		sealed class NoPush : IRemoteNotificationManager
		{
			public override void RegisterRemoteNotification() { }
			public override void RemoveNotification() { }
			public override void UploadDeviceToken() { }
		}
	}

	/// <summary>A screen that records each call the managers make on it and answers as told.</summary>
	public class ViewRecorder : DispatchProxy
	{
		readonly List<KeyValuePair<string, object[]>> _Calls = new List<KeyValuePair<string, object[]>>();

		/// <summary>The answer to a call by name (null: the type's default).</summary>
		public Func<string, object[], object> Answer;

		public static T Create<T>(out ViewRecorder recorder)
		{
			T view = Create<T, ViewRecorder>();
			recorder = (ViewRecorder)(object)view;
			return view;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			lock (_Calls)
				_Calls.Add(new KeyValuePair<string, object[]>(method.Name, args));
			var answer = Answer == null ? null : Answer(method.Name, args);
			if (answer == null && method.ReturnType != typeof(void) && method.ReturnType.IsValueType)
				answer = Activator.CreateInstance(method.ReturnType);
			return answer;
		}

		public List<object[]> Calls(string name)
		{
			lock (_Calls)
				return _Calls.Where(c => c.Key == name).Select(c => c.Value).ToList();
		}

		public string[] Names()
		{
			lock (_Calls)
				return _Calls.Select(c => c.Key).ToArray();
		}

		/// <summary>Waits until name has been called count times; its arguments then.</summary>
		public object[] WaitFor(string name, int count = 1, int seconds = 20)
		{
			Wait.Until(() => Calls(name).Count >= count, seconds,
				() => name + " was not called " + count + " time(s); calls: " + string.Join(", ", Names()));
			return Calls(name)[count - 1];
		}
	}
}
