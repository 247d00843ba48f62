using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GarreRio.Tests.Jobs
{
	/// <summary>A child program whose standard output is read line by line and whose standard error is kept.</summary>
	sealed class ChildProcess : IDisposable
	{
		readonly Process _Process;
		readonly BlockingCollection<string> _Lines = new BlockingCollection<string>();
		readonly StringBuilder _Errors = new StringBuilder();

		public ChildProcess(string dll, string args, params (string, string)[] env)
		{
			var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args) {
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
			};
			foreach (var (name, value) in env)
				info.Environment[name] = value;
			_Process = Process.Start(info);
			new Thread(() => {
				string line;
				while ((line = _Process.StandardOutput.ReadLine()) != null)
					_Lines.Add(line);
				_Lines.CompleteAdding();
			}) { IsBackground = true }.Start();
			_Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_Errors) _Errors.AppendLine(e.Data); };
			_Process.BeginErrorReadLine();
		}

		/// <summary>The next line of standard output; throws when none comes within the timeout or the program ended.</summary>
		public string ReadLine(int timeoutMs, string sofar)
		{
			string line;
			try {
				if (_Lines.TryTake(out line, timeoutMs))
					return line;
			} catch (InvalidOperationException) {
			}
			throw new TimeoutException((_Lines.IsCompleted ? "the program ended" : "no answer within " + timeoutMs + " ms")
				+ "\n--- output so far\n" + sofar + "\n--- standard error (end)\n" + ErrorTail());
		}

		public void WriteLine(string line)
		{
			_Process.StandardInput.WriteLine(line);
			_Process.StandardInput.Flush();
		}

		public string ErrorTail()
		{
			lock (_Errors) {
				var text = _Errors.ToString();
				return text.Length > 6000 ? text.Substring(text.Length - 6000) : text;
			}
		}

		public void Dispose()
		{
			try {
				if (!_Process.HasExited) {
					_Process.Kill(true);
					_Process.WaitForExit(5000);
				}
			} catch (InvalidOperationException) {
			}
			_Process.Dispose();
		}
	}

	/// <summary>Where the built programs are: bin/&lt;cfg&gt;/net10.0 of each project, the configuration this test was built in.</summary>
	static class Built
	{
		static readonly DirectoryInfo Here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));

		public static string Repo {
			get {
				var dir = Here;
				while (dir != null && !File.Exists(Path.Combine(dir.FullName, "GarreRio.sln")))
					dir = dir.Parent;
				return dir?.FullName ?? throw new InvalidOperationException("no GarreRio.sln above " + Here.FullName);
			}
		}

		public static string Program(string folder, string name)
		{
			var path = Path.Combine(Repo, folder, name, "bin", Here.Parent.Name, Here.Name, name + ".dll");
			return File.Exists(path) ? path : throw new FileNotFoundException("not built: " + path);
		}
	}

	/// <summary>The web server (stubs/Backend) on a loopback port, with a fresh data folder; it can be stopped and started again on the same port.</summary>
	sealed class BackendServer : IDisposable
	{
		readonly string _DataDir = Temp.Folder("backend");
		ChildProcess _Process;

		public int Port { get; private set; }
		public string Url => "http://127.0.0.1:" + Port;
		public string DataDir => _DataDir;

		public BackendServer() => Start();

		public void Start()
		{
			_Process = new ChildProcess(Built.Program("stubs", "Backend"), "", ("PORT", Port.ToString()), ("BACKEND_DATA_DIR", _DataDir));
			const string listening = "Backend listening on http://127.0.0.1:";
			var output = new StringBuilder();
			string line;
			while (!(line = _Process.ReadLine(30000, output.ToString())).StartsWith(listening))
				output.AppendLine(line);
			Port = int.Parse(line.Substring(listening.Length).Split(' ')[0]);
		}

		public void Stop()
		{
			_Process?.Dispose();
			_Process = null;
		}

		public void Dispose() => Stop();
	}

	/// <summary>
	/// The phone (stubs/Device) running the built app against a backend, in a data folder of its own (fresh unless given).
	/// <see cref="Run"/> sends one action and returns its output; it throws when the status is not "ok" or the app crashed.
	/// </summary>
	sealed class DeviceSession : IDisposable
	{
		readonly ChildProcess _Process;

		public string DataDir { get; }

		public DeviceSession(BackendServer backend, string dataDir = null)
		{
			DataDir = dataDir ?? Temp.Folder("device");
			_Process = new ChildProcess(Built.Program("stubs", "Device"),
				"--app \"" + Built.Program("src", "GarreRio") + "\" --data \"" + DataDir + "\"",
				("IM_SERVER_URL", backend.Url));
			Check("boot", ReadAnswer(60000), "ready");
		}

		/// <summary>The action's output without its status line.</summary>
		public string Run(string action, int timeoutMs = 60000)
		{
			_Process.WriteLine(action);
			var output = ReadAnswer(timeoutMs);
			Check(action, output, "ok");
			return output.Substring(0, output.Length - 3);
		}

		/// <summary>Waits until the screen shows the text, and returns the screen.</summary>
		public string WaitFor(string text)
		{
			Run("waitfor " + text);
			return Run("screen");
		}

		/// <summary>The app's log so far (its log files in the phone's cache folder).</summary>
		public string Log => string.Join("\n", Directory.GetFiles(Path.Combine(DataDir, "cache", "Logs")).Select(File.ReadAllText));

		/// <summary>A first start as the user makes it: the first team picked, calibration closed; returns the camera screen with its frames.</summary>
		public string StartOnCameraScreen()
		{
			WaitFor("activity: SelreBex.GarreRio.TeamsActivity");
			Run("pick ACTIVITY_TEAMS_LIST 0");
			WaitFor("activity: SelreBex.GarreRio.CalibrationActivity");
			Run("tap closeButton");
			return WaitFor("#LiveImageView image=bitmap");
		}

		/// <summary>The first camera screen's swipe tutorial holds back its buttons (capture, camera, sidebar) until the masks
		/// button puts it away: the masks screen, and back.</summary>
		public void PutSwipeTutorialAway()
		{
			Run("tap masksButton");
			WaitFor("activity: SelreBex.GarreRio.MasksActivity");
			Run("back");
			if (WaitFor("activity: SelreBex.GarreRio.MainActivity").Contains("#swipeOverlay"))
				throw new InvalidOperationException("the swipe tutorial is still shown");
		}

		/// <summary>The engine's log line for loading a team's downloaded mask.</summary>
		public string LoadingMask(string team, string mask, string file)
		{
			return "Loading mask: " + Path.Combine(DataDir, "files", "packs", team, mask, file + ".imbin");
		}

		/// <summary>Waits until the app's log, from the given length on, holds the text.</summary>
		public void WaitForLog(int from, string text)
		{
			Wait.Until(() => Log.IndexOf(text, from, StringComparison.Ordinal) >= 0, 20, () => "the app's log lacks " + text);
		}

		/// <summary>The lines up to the status line ("ready", "ok" or "error: ...") or the crash that ended the app, that one included.</summary>
		string ReadAnswer(int timeoutMs)
		{
			var output = new StringBuilder();
			string line;
			do {
				line = _Process.ReadLine(timeoutMs, output.ToString());
				output.Append(line).Append('\n');
			} while (line != "ready" && line != "ok" && !line.StartsWith("error: ") && !line.StartsWith("crash: "));
			return output.ToString();
		}

		void Check(string action, string output, string status)
		{
			if (!("\n" + output).EndsWith("\n" + status + "\n") || ("\n" + output).Contains("\ncrash: "))
				throw new InvalidOperationException(action + " → " + output + "--- standard error (end)\n" + _Process.ErrorTail());
		}

		public void Dispose() => _Process.Dispose();
	}
}
