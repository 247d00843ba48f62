// The phone (stand-in for an Android device running the app): it does the host's part and no more.
//
// Start:   dotnet Device.dll [--app PATH/TO/App.dll] [--data DIR]
//   --app   the app assembly; else env DEVICE_APP; else an app next to this program, found as the one assembly
//           there holding an [Application] class (e.g. GarreRio.dll); else src/GarreRio/bin/<cfg>/net10.0/GarreRio.dll
//           of the repository this program was built in.
//   --data  the phone's data folder (files, cache, shared prefs, sdcard); else env ANDROID_DATA_DIR; else a temp
//           folder. It is handed to the app as ANDROID_DATA_DIR; its cache/ folder is the app's temp folder (TMPDIR),
//           as on Android. The app's Resources/ and Assets/ folders next to the app assembly are handed on as
//           ANDROID_RES_DIR / ANDROID_ASSETS_DIR unless those are set.
// Boot:    the app is found by what it declares: the class marked [Application] (an Android.App.Application) is
//          made with its (IntPtr, JniHandleOwnership) constructor and gets OnCreate; then the activity marked
//          [Activity(MainLauncher = true)] is started on the UI thread (the main looper), as the launcher does.
//          The device prints "ready" once that settled (or "error: ..." or a crash, and exits with 1).
//
// Protocol: one action per line on standard input; each action runs on the UI thread and its output ends with
// exactly one status line: "ok" or "error: <message>". An exception the app leaves unhandled (on the UI thread or any
// other) ends the app, as on Android: the device prints "crash: <Type>: <message>" in place of the status line, the
// app's crash reporter writes its report, and the device exits with status 1. Everything the app itself writes to
// the console goes to standard error, so standard output carries only the device's lines. Empty lines and lines
// starting with '#' are ignored (no output).
//
// A <target> names a view on screen (the top dialog first, then the current activity):
//   idName        the first shown view with that id (android:id="@+id/idName"), e.g. captureButton
//   idName[n]     the n-th (0-based) shown view with that id, e.g. sidebarButton[2] (rows of a list share ids)
//   android:NAME  a framework id (android:id="@android:id/NAME"), e.g. android:list (a ListFragment's list)
//   =Some text    (only as the last argument) the first shown view whose text is exactly "Some text"
//
// Actions:
//   tap <target>                 a finger tap: touch down and up on the view (touch listeners, then click/onClick)
//   type <target> <text>         the text field's text becomes <text> (rest of the line)
//   pick <target> <row>          a tap on row <row> (adapter position, 0-based) of a list/grid: touch down and up on
//                                the row (the list's touch listeners), then the item click (ItemClick)
//   longpress <target>           touch down and hold until it is a long press (long-click listeners)
//   release <target>             lift the finger held by longpress (touch up)
//   swipe <target> <dir>         dir = left|right|up|down. A pager pages (left = next), a drawer layout opens/closes
//                                its drawer (right opens the start drawer), a list/grid scrolls (up = later rows; down
//                                at the top pulls to refresh where the list supports it); any other view gets a fling
//                                (down, move, up over 400 px in 100 ms)
//   back                         the back button: a shown HUD takes it (runs its cancel callback, if any); else it
//                                cancels a cancelable dialog, returns from another app (its result: canceled), or
//                                goes to the activity's OnBackPressed
//   home                         the home button: the app goes to the background (onPause/onStop, UI hidden)
//   launch                       the launcher icon: brings the app back, or starts the MainLauncher when none is left
//   dialog <answer>              answers the top dialog: a button by its text or by positive|negative|neutral, a list
//                                row by its index, a date picker by yyyy-MM-dd or ok, or cancel
//   chooser <n|ok|cancel>        answers what the app handed to another app (share chooser, URL, e-mail, the most
//                                recent first): cancel → Result.Canceled, anything else → Result.Ok (n is the pick,
//                                printed only); the app comes back and gets OnActivityResult where it asked for one
//   hud                          a tap on the shown HUD (its click callback); while a HUD is shown it covers the
//                                screen: actions on views fail, and back only runs its cancel callback if any
//   notification [id]            opens a posted notification (the newest without id): its intent is started
//                                (an auto-cancel notification goes away)
//   push <json | key=value ...>  delivers a push message to the app's GcmListenerService (OnMessageReceived with
//                                from "device" and the pairs as string extras), on a background thread
//   intent <action> [<data>|-] [key=value ...]
//                                another app (or the launcher) starts the MainLauncher activity with an intent of that
//                                action, data URI (- for none) and string extras (no spaces): a new activity on the
//                                app's stack, or the first one when none is left (e.g. intent android.intent.action.VIEW
//                                garrerio://x)
//   lowmemory                    the system runs low on memory: the app's Application gets OnLowMemory
//   trigger <name>               the user makes the gesture the face-paint engine watches for: the engine stand-in
//                                fires its trigger <name> (e.g. mouthopen_start) to the app's trigger callbacks
//   wait <ms>                    lets the phone run for <ms> milliseconds
//   waitfor <text>               waits until the screen (as "screen" prints it) contains <text>; error on timeout
//   waitgone <text>              waits until the screen no longer contains <text>; error on timeout
//   timeout <ms>                 sets the waitfor/waitgone timeout (default 20000, or env DEVICE_TIMEOUT_MS)
//                                (an action also fails when the UI thread does not come round to it within
//                                env DEVICE_UI_TIMEOUT_MS, default 30000: the app blocks its UI thread)
//   screen                       prints the screen between "--- screen" and "--- end":
//                                  activity: <full class name> | (none) | (background) <name>
//                                  stack: <bottom> > ... > <top>
//                                  title: <activity title> (if set)
//                                  then the shown views, indented by depth, each as
//                                    view <Type> #<idName> "<text>" [flags]
//                                  flags: checked|unchecked, disabled, alpha=0, progress=<p>/<max>,
//                                  image=<drawable name|bitmap>, rows=<first>..<last>/<count> (lists; rows follow)
//                                  (views with neither id nor text are left out; their children are kept), then
//                                  dialog: <Type>, its lines ("title: ..", "message: ..", "button positive: ..",
//                                  "item n: ..", "date: ..") and its views; hud: <kind> "<status>" [progress=n];
//                                  toast: "<text>"; notification <id>: "<title>" "<text>";
//                                  external: <action> [type=..] [data=..] [package=..] [for-result=<code>] "<title>"
//   quit                         exits (status "ok" first)
using System;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using Environment = System.Environment;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Device
{
	public static class Program
	{
		static TextWriter output;
		static int timeoutMs = 20000;
		static Type mainLauncher;
		static Looper ui;
		static int crashed;

		public static int Main(string[] args)
		{
			output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
			Console.SetOut(Console.Error);
			string app = Environment.GetEnvironmentVariable("DEVICE_APP"), data = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--app" && i + 1 < args.Length) app = args[++i];
				else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (!args[i].StartsWith("--") && app == null) app = args[i];
			}
			if (int.TryParse(Environment.GetEnvironmentVariable("DEVICE_TIMEOUT_MS"), out var t)) timeoutMs = t;
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
			{
				// The first crash ends the app: another thread's, meanwhile, is never reported.
				if (Interlocked.Exchange(ref crashed, 1) == 1) Thread.Sleep(Timeout.Infinite);
				PrintCrash((Exception)e.ExceptionObject);
			};
			try
			{
				Boot(app, data);
			}
			catch (Exception e)
			{
				var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				output.WriteLine("error: boot failed: " + inner.GetType().Name + ": " + inner.Message);
				Console.Error.WriteLine(inner);
				return 1;
			}
			output.WriteLine("ready");
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line == "quit") { output.WriteLine("ok"); break; }
				string status;
				try
				{
					Run(line);
					status = "ok";
				}
				catch (Exception e)
				{
					var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					status = "error: " + (inner is DeviceError ? inner.Message : inner.GetType().Name + ": " + inner.Message);
					if (!(inner is DeviceError)) Console.Error.WriteLine(inner);
				}
				output.WriteLine(status);
			}
			output.Flush();
			// App threads (camera, timers) must not keep the phone running once the user is done.
			Environment.Exit(0);
			return 0;
		}

		sealed class DeviceError : Exception { public DeviceError(string m) : base(m) { } }

		// ---- boot ----

		static void Boot(string app, string data)
		{
			data = data ?? Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
			if (string.IsNullOrEmpty(data)) data = Path.Combine(Path.GetTempPath(), "device-data-" + Process.GetCurrentProcess().Id);
			data = Path.GetFullPath(data);
			Directory.CreateDirectory(data);
			Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", data);
			Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(data, "cache")).FullName);

			var appPath = FindApp(app) ?? throw new DeviceError("no app found: give --app PATH (or env DEVICE_APP)");
			var appDir = Path.GetDirectoryName(appPath);
			SetIfUnset("ANDROID_RES_DIR", Path.Combine(appDir, "Resources"));
			SetIfUnset("ANDROID_ASSETS_DIR", Path.Combine(appDir, "Assets"));
			HookLoading(appDir);
			var asm = AssemblyLoadContext.Default.LoadFromAssemblyPath(appPath);
			DeviceState.AppAssembly = asm;
			DeviceState.AppDirectory = appDir;

			var types = LoadableTypes(asm);
			var appType = types.FirstOrDefault(x => typeof(Application).IsAssignableFrom(x) && x.GetCustomAttributesData().Any(a => a.AttributeType.Name == "ApplicationAttribute"))
				?? throw new DeviceError("the app declares no [Application] class");
			mainLauncher = types.FirstOrDefault(x => typeof(Activity).IsAssignableFrom(x) && x.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true)
				?? throw new DeviceError("the app declares no [Activity(MainLauncher = true)]");

			ui = Looper.MainLooper;
			OnUi(() =>
			{
				var ctor = appType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null)
					?? throw new DeviceError(appType.FullName + " has no (IntPtr, JniHandleOwnership) constructor");
				var application = (Application)ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
				if (Application.Context != application) throw new DeviceError("Application.Context is not the app's Application");
				application.OnCreate();
				ActivityTask.Launch(mainLauncher);
			});
			Settle();
		}

		static void SetIfUnset(string name, string value)
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)) && Directory.Exists(value)) Environment.SetEnvironmentVariable(name, value);
		}

		static Type[] LoadableTypes(Assembly asm)
		{
			try { return asm.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
		}

		static string FindApp(string app)
		{
			if (!string.IsNullOrEmpty(app)) return File.Exists(app) ? Path.GetFullPath(app) : throw new DeviceError("app not found: " + app);
			var here = AppContext.BaseDirectory;
			var own = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
			foreach (var dll in Directory.GetFiles(here, "*.dll"))
			{
				var name = Path.GetFileNameWithoutExtension(dll);
				if (own.Contains(name) || name.StartsWith("System.") || name.StartsWith("Microsoft.")) continue;
				if (DeclaresApplication(dll)) return dll;
			}
			// The repository layout: stubs/Device/bin/<cfg>/net10.0/ → src/GarreRio/bin/<cfg>/net10.0/GarreRio.dll
			var dir = new DirectoryInfo(here);
			var cfg = dir.Parent?.Name;
			var repo = dir.Parent?.Parent?.Parent?.Parent?.Parent;
			if (repo != null && cfg != null)
			{
				var p = Path.Combine(repo.FullName, "src", "GarreRio", "bin", cfg, dir.Name, "GarreRio.dll");
				if (File.Exists(p)) return p;
			}
			return null;
		}

		static bool DeclaresApplication(string dll)
		{
			try
			{
				using (var fs = File.OpenRead(dll))
				using (var pe = new System.Reflection.PortableExecutable.PEReader(fs))
				{
					if (!pe.HasMetadata) return false;
					var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
					foreach (var h in md.CustomAttributes)
					{
						var ca = md.GetCustomAttribute(h);
						if (ca.Constructor.Kind != System.Reflection.Metadata.HandleKind.MemberReference) continue;
						var mr = md.GetMemberReference((System.Reflection.Metadata.MemberReferenceHandle)ca.Constructor);
						if (mr.Parent.Kind != System.Reflection.Metadata.HandleKind.TypeReference) continue;
						var tr = md.GetTypeReference((System.Reflection.Metadata.TypeReferenceHandle)mr.Parent);
						if (md.GetString(tr.Name) == "ApplicationAttribute" && md.GetString(tr.Namespace) == "Android.App") return true;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>The app's own dependencies and native libraries come from the app's folder.</summary>
		static void HookLoading(string appDir)
		{
			AssemblyLoadContext.Default.Resolving += (ctx, name) =>
			{
				var p = Path.Combine(appDir, name.Name + ".dll");
				return File.Exists(p) ? ctx.LoadFromAssemblyPath(p) : null;
			};
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (asm, name) =>
			{
				var rid = RuntimeInformation.RuntimeIdentifier;
				var arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
				foreach (var dir in new[] { appDir, Path.Combine(appDir, "runtimes", rid, "native"), Path.Combine(appDir, "runtimes", "linux-" + arch, "native") })
				{
					foreach (var file in new[] { name, "lib" + name + ".so", name + ".so" })
					{
						var p = Path.Combine(dir, file);
						if (File.Exists(p) && NativeLibrary.TryLoad(p, out var h)) return h;
					}
				}
				return IntPtr.Zero;
			};
		}

		// ---- UI thread ----

		static T OnUi<T>(Func<T> f)
		{
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim(false))
			{
				new Handler(ui).Post(() =>
				{
					// The app's exception ends the app (DeviceState.ReportCrash); the device's own fails the action.
					try { result = f(); }
					catch (DeviceError e) { error = e; }
					catch (Exception e) { DeviceState.ReportCrash(e); }
					finally { done.Set(); }
				});
				if (!done.Wait(UiTimeoutMs)) throw new DeviceError("the UI thread did not answer within " + UiTimeoutMs + " ms (the app blocks it)");
			}
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		static void OnUi(Action a) { OnUi<object>(() => { a(); return null; }); }

		/// <summary>Lets what the action queued on the UI thread run (lifecycle steps, transactions, layout).</summary>
		static void Settle()
		{
			for (int i = 0; i < 6; i++) WaitIdle();
			OnUi(LayoutAll);
			for (int i = 0; i < 3; i++) WaitIdle();
		}

		/// <summary>How long the UI thread may take to come round to the device's work (env DEVICE_UI_TIMEOUT_MS).</summary>
		static readonly int UiTimeoutMs = int.TryParse(Environment.GetEnvironmentVariable("DEVICE_UI_TIMEOUT_MS"), out var ms) ? ms : 30000;

		/// <summary>Waits until everything queued on the UI thread before now has run.</summary>
		static void WaitIdle()
		{
			using (var done = new ManualResetEventSlim(false))
			{
				new Handler(ui).Post(() => done.Set());
				if (!done.Wait(UiTimeoutMs)) throw new DeviceError("the UI thread did not answer within " + UiTimeoutMs + " ms (the app blocks it)");
			}
		}

		static void LayoutAll()
		{
			var top = DeviceState.Top;
			if (top != null) top.Window.PerformLayout();
			List<Dialog> dialogs;
			lock (DeviceState.Lock) dialogs = DeviceState.Dialogs.ToList();
			foreach (var d in dialogs) d.Window.PerformLayout();
		}

		static void PrintCrash(Exception e)
		{
			var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			output.WriteLine("crash: " + inner.GetType().Name + ": " + OneLine(inner.Message));
		}

		static string OneLine(string s) { return (s ?? "").Replace("\r", "").Replace("\n", "\\n"); }

		// ---- actions ----

		static void Run(string line)
		{
			var sp = line.IndexOf(' ');
			var cmd = sp < 0 ? line : line.Substring(0, sp);
			var rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			switch (cmd)
			{
				case "screen":
					Settle();
					output.Write(OnUi(Screen));
					return;
				case "tap":
					Act(() => Tap(Find(rest)));
					return;
				case "type":
					{
						SplitTarget(rest, out var target, out var value);
						Act(() =>
						{
							var v = Find(target) as TextView ?? throw new DeviceError(target + " is not a text field");
							v.Text = value;
						});
						return;
					}
				case "pick":
					{
						SplitTarget(rest, out var target, out var rowText);
						if (!int.TryParse(rowText, out var row)) throw new DeviceError("pick needs a row number");
						Act(() => Pick(Find(target), row));
						return;
					}
				case "longpress":
					Act(() =>
					{
						var v = Find(rest);
						v.DispatchTouchEvent(Touch(MotionEventActions.Down, v, 0, 0, 0));
						v.DeviceLongPress();
					});
					return;
				case "release":
					Act(() => { var v = Find(rest); v.DispatchTouchEvent(Touch(MotionEventActions.Up, v, 0, 0, 600)); });
					return;
				case "swipe":
					{
						SplitTarget(rest, out var target, out var dir);
						Act(() => Swipe(Find(target), dir));
						return;
					}
				case "back":
					Act(() =>
					{
						HudRecord hud;
						lock (DeviceState.Lock) hud = DeviceState.Hud;
						if (hud != null)
						{
							// The HUD is a modal dialog: cancelable only where a cancel callback was given.
							if (hud.CancelCallback == null) return;
							lock (DeviceState.Lock) DeviceState.Hud = null;
							hud.CancelCallback();
							return;
						}
						ActivityTask.Back();
					});
					return;
				case "hud":
					Act(() =>
					{
						HudRecord hud;
						lock (DeviceState.Lock) hud = DeviceState.Hud;
						if (hud == null) throw new DeviceError("no HUD is shown");
						if (hud.ClickCallback == null) throw new DeviceError("the HUD takes no tap");
						hud.ClickCallback();
					});
					return;
				case "home":
					Act(ActivityTask.ToBackground);
					return;
				case "launch":
					Act(() => ActivityTask.Launch(mainLauncher));
					return;
				case "dialog":
					Act(() =>
					{
						Dialog d;
						lock (DeviceState.Lock) d = DeviceState.Dialogs.LastOrDefault();
						if (d == null) throw new DeviceError("no dialog is shown");
						d.Window.PerformLayout();
						if (!d.Answer(rest)) throw new DeviceError("the dialog has no answer \"" + rest + "\"");
					});
					return;
				case "chooser":
					Act(() =>
					{
						ExternalActivity ext;
						lock (DeviceState.Lock) ext = DeviceState.External.LastOrDefault();
						if (ext == null) throw new DeviceError("nothing was handed to another app");
						var cancel = string.Equals(rest, "cancel", StringComparison.OrdinalIgnoreCase);
						ActivityTask.AnswerExternal(ext, cancel ? Result.Canceled : Result.Ok, null);
					});
					return;
				case "notification":
					Act(() =>
					{
						Notification n;
						int id;
						lock (DeviceState.Lock)
						{
							if (DeviceState.Notifications.Count == 0) throw new DeviceError("no notification");
							if (rest.Length == 0) id = DeviceState.Notifications.Keys.Last();
							else if (!int.TryParse(rest, out id)) throw new DeviceError("notification needs an id number");
							if (!DeviceState.Notifications.TryGetValue(id, out n)) throw new DeviceError("no notification " + id);
						}
						if (n.ContentIntent == null) throw new DeviceError("the notification has no intent");
						n.ContentIntent.Send();
					});
					return;
				case "push":
					Push(rest);
					Settle();
					return;
				case "intent":
					{
						var intent = AppIntent(rest);
						Act(() => ActivityTask.Deliver(intent));
						return;
					}
				case "lowmemory":
					Act(() => ((Application)Application.Context).OnLowMemory());
					return;
				case "trigger":
					if (FacePaintStandIn_FireTrigger(rest) == 0) throw new DeviceError("no face-paint engine is running");
					Settle();
					return;
				case "wait":
					Thread.Sleep(int.Parse(rest));
					Settle();
					return;
				case "waitfor":
				case "waitgone":
					{
						var want = cmd == "waitfor";
						var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
						while (true)
						{
							Settle();
							var s = OnUi(Screen);
							if (s.Contains(rest) == want) return;
							if (DateTime.UtcNow > until) throw new DeviceError("timeout " + cmd + " " + rest);
							Thread.Sleep(100);
						}
					}
				case "timeout":
					timeoutMs = int.Parse(rest);
					return;
				default:
					throw new DeviceError("unknown action: " + cmd);
			}
		}

		static void Act(Action a)
		{
			Settle();
			OnUi(a);
			Settle();
		}

		static void SplitTarget(string rest, out string target, out string value)
		{
			var sp = rest.IndexOf(' ');
			if (sp < 0 || rest.StartsWith("=")) throw new DeviceError("expected <target> <value>");
			target = rest.Substring(0, sp);
			value = rest.Substring(sp + 1);
		}

		static MotionEvent Touch(MotionEventActions action, View v, float dx, float dy, long dt, long? downTime = null)
		{
			var now = Environment.TickCount64 + dt;
			return new MotionEvent(action, v.Width / 2f + dx, v.Height / 2f + dy, now, downTime ?? now);
		}

		static void Tap(View v) { Tap(v, v.Width / 2f, v.Height / 2f); }

		static void Tap(View v, float x, float y)
		{
			var t0 = Environment.TickCount64;
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y, t0, t0));
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y, t0 + 80, t0));
		}

		static void Pick(View v, int row)
		{
			var list = v as AdapterView ?? throw new DeviceError("not a list: " + Describe(v));
			if (row < 0 || row >= list.Count) throw new DeviceError("no row " + row + " (the list has " + list.Count + ")");
			if (list.GetRowView(row) == null)
			{
				list.SetSelection(row);
				list.RootView.Measure(View.MeasureSpec.MakeMeasureSpec(DeviceState.ScreenWidth, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(DeviceState.ScreenHeight, MeasureSpecMode.Exactly));
				LayoutAll();
			}
			var rowView = list.GetRowView(row);
			if (list.Adapter != null && !list.Adapter.IsEnabled(row)) throw new DeviceError("row " + row + " is disabled");
			if (rowView != null) Tap(list, (rowView.Left + rowView.Right) / 2f, (rowView.Top + rowView.Bottom) / 2f);
			if (!list.PerformItemClick(rowView, row, list.Adapter.GetItemId(row)) && rowView != null) rowView.PerformClick();
		}

		static bool CallHelper(View v, string name, params object[] args)
		{
			var m = v.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
			if (m == null) return false;
			var r = m.Invoke(v, args);
			return !(r is bool b) || b;
		}

		static void Swipe(View v, string dir)
		{
			bool left = dir == "left", right = dir == "right", up = dir == "up", down = dir == "down";
			if (!(left || right || up || down)) throw new DeviceError("swipe direction must be left, right, up or down");
			if ((left || right) && CallHelper(v, "DeviceSwipe", left)) return;
			if (v is AbsListView list && (up || down))
			{
				if (down && list.FirstVisiblePosition == 0 && CallHelper(v, "DevicePull")) return;
				list.DeviceScroll(up);
				return;
			}
			float dx = left ? -400 : right ? 400 : 0, dy = up ? -400 : down ? 400 : 0;
			var t0 = Environment.TickCount64;
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, v.Width / 2f, v.Height / 2f, t0, t0));
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, v.Width / 2f + dx / 2, v.Height / 2f + dy / 2, t0 + 50, t0));
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, v.Width / 2f + dx, v.Height / 2f + dy, t0 + 100, t0));
		}

		static void Push(string rest)
		{
			var extras = new Dictionary<string, string>();
			if (rest.StartsWith("{"))
			{
				using (var doc = JsonDocument.Parse(rest))
					foreach (var p in doc.RootElement.EnumerateObject())
						extras[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
			}
			else
			{
				foreach (var pair in SplitPairs(rest))
				{
					var (key, value) = KeyValue(pair, "push needs key=value pairs or a JSON object");
					extras[key] = value;
				}
			}
			var type = LoadableTypes(DeviceState.AppAssembly).FirstOrDefault(t => !t.IsAbstract && Derives(t, "GcmListenerService"))
				?? throw new DeviceError("the app has no GcmListenerService");
			var method = type.GetMethod("OnMessageReceived", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(Bundle) }, null)
				?? throw new DeviceError(type.Name + " has no OnMessageReceived(string, Bundle)");
			var service = Activator.CreateInstance(type, true);
			type.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(service, null);
			var bundle = new Bundle();
			foreach (var kv in extras) bundle.PutString(kv.Key, kv.Value);
			Task.Run(() => method.Invoke(service, new object[] { "device", bundle })).GetAwaiter().GetResult();
		}

		/// <summary>An intent for the MainLauncher activity as another app sends it: action, data URI (- for none), string extras.</summary>
		static Intent AppIntent(string rest)
		{
			var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) throw new DeviceError("intent needs an action");
			var intent = new Intent(Application.Context, mainLauncher);
			intent.SetAction(words[0]);
			if (words.Length > 1 && words[1] != "-") intent.Data = Android.Net.Uri.Parse(words[1]);
			foreach (var pair in words.Skip(2))
			{
				var (key, value) = KeyValue(pair, "intent extras are key=value pairs");
				intent.PutExtra(key, value);
			}
			return intent;
		}

		static (string, string) KeyValue(string pair, string usage)
		{
			var eq = pair.IndexOf('=');
			if (eq <= 0) throw new DeviceError(usage);
			return (pair.Substring(0, eq), pair.Substring(eq + 1));
		}

		/// <summary>The engine stand-in the app loaded (stubs/FacePaintSDK, found in the app's folder): it fires the
		/// trigger to the app's callbacks; answers how many running engines did.</summary>
		[DllImport("FacePaintSDK")]
		static extern int FacePaintStandIn_FireTrigger(string name);

		static IEnumerable<string> SplitPairs(string s)
		{
			var sb = new StringBuilder();
			bool quoted = false;
			foreach (var c in s)
			{
				if (c == '"') { quoted = !quoted; continue; }
				if (c == ' ' && !quoted) { if (sb.Length > 0) yield return sb.ToString(); sb.Clear(); continue; }
				sb.Append(c);
			}
			if (sb.Length > 0) yield return sb.ToString();
		}

		static bool Derives(Type t, string baseName)
		{
			for (var b = t.BaseType; b != null; b = b.BaseType) if (b.Name == baseName) return true;
			return false;
		}

		// ---- finding views ----

		/// <summary>Shown views of the top dialog then of the current activity, depth first, with their depth.</summary>
		static IEnumerable<KeyValuePair<View, int>> Shown(View root, int depth)
		{
			if (root.Visibility != ViewStates.Visible) yield break;
			yield return new KeyValuePair<View, int>(root, depth);
			if (root is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
				{
					var c = g.GetChildAt(i);
					if (!g.IsChildOnScreen(c)) continue;
					foreach (var x in Shown(c, depth + 1)) yield return x;
				}
		}

		static IEnumerable<View> Roots()
		{
			Dialog d;
			lock (DeviceState.Lock) d = DeviceState.Dialogs.LastOrDefault();
			if (d != null) yield return d.Window.DecorView;
			var top = DeviceState.Top;
			if (top != null && !DeviceState.InBackground && d == null) yield return top.Window.DecorView;
		}

		static View Find(string target)
		{
			if (string.IsNullOrEmpty(target)) throw new DeviceError("no target given");
			lock (DeviceState.Lock)
				if (DeviceState.Hud != null) throw new DeviceError("the HUD covers the screen (\"" + DeviceState.Hud.Status + "\")");
			LayoutAll();
			var views = Roots().SelectMany(r => Shown(r, 0)).Select(kv => kv.Key).ToList();
			if (target.StartsWith("="))
			{
				var text = target.Substring(1);
				return views.FirstOrDefault(v => v.ScreenText == text) ?? throw new DeviceError("no view shows \"" + text + "\"");
			}
			var index = 0;
			var name = target;
			var br = target.IndexOf('[');
			if (br > 0 && target.EndsWith("]"))
			{
				name = target.Substring(0, br);
				if (!int.TryParse(target.Substring(br + 1, target.Length - br - 2), out index)) throw new DeviceError("bad index in " + target);
			}
			var id = name.StartsWith("android:") ? ResourceTable.ParseReference("@android:id/" + name.Substring(8)) : ResourceTable.GetId("id", name);
			if (id == 0) throw new DeviceError("unknown id " + name);
			var matches = views.Where(v => v.Id == id).ToList();
			if (index < matches.Count) return matches[index];
			var anywhere = Roots().SelectMany(r => r.SelfAndDescendants()).Any(v => v.Id == id);
			throw new DeviceError(anywhere ? name + " is not shown" : "no view " + target + " on screen");
		}

		// ---- screen ----

		static string Screen()
		{
			LayoutAll();
			var sb = new StringBuilder();
			sb.Append("--- screen\n");
			List<Activity> stack;
			lock (DeviceState.Lock) stack = DeviceState.Stack.ToList();
			var top = stack.LastOrDefault();
			if (top == null) sb.Append("activity: (none)\n");
			else if (DeviceState.InBackground) sb.Append("activity: (background) " + top.GetType().FullName + "\n");
			else sb.Append("activity: " + top.GetType().FullName + "\n");
			if (stack.Count > 0) sb.Append("stack: " + string.Join(" > ", stack.Select(a => a.GetType().Name)) + "\n");
			if (top != null && !DeviceState.InBackground)
			{
				if (!string.IsNullOrEmpty(top.Title)) sb.Append("title: " + top.Title + "\n");
				AppendViews(sb, top.Window.DecorView, "");
			}
			List<Dialog> dialogs;
			lock (DeviceState.Lock) dialogs = DeviceState.Dialogs.ToList();
			foreach (var d in dialogs)
			{
				sb.Append("dialog: " + d.GetType().Name + "\n");
				foreach (var l in d.ScreenLines()) sb.Append("  " + OneLine(l) + "\n");
				AppendViews(sb, d.Window.DecorView, "  ");
			}
			lock (DeviceState.Lock)
			{
				var hud = DeviceState.Hud;
				if (hud != null) sb.Append("hud: " + hud.Kind + (hud.Status != null ? " \"" + OneLine(hud.Status) + "\"" : "") + (hud.Progress >= 0 ? " progress=" + hud.Progress : "") + "\n");
				DeviceState.Toasts.RemoveAll(x => x.Until < DateTime.UtcNow);
				foreach (var t in DeviceState.Toasts) sb.Append("toast: \"" + OneLine(t.Text) + "\"\n");
				foreach (var kv in DeviceState.Notifications)
					sb.Append("notification " + kv.Key + ": \"" + OneLine(kv.Value.Title) + "\" \"" + OneLine(kv.Value.Text) + "\"\n");
				foreach (var e in DeviceState.External) sb.Append("external: " + DescribeIntent(e) + "\n");
			}
			sb.Append("--- end\n");
			return sb.ToString();
		}

		static string DescribeIntent(ExternalActivity e)
		{
			var i = e.Intent;
			var title = "";
			if (i.Action == Intent.ActionChooser)
			{
				title = " \"" + OneLine(i.GetStringExtra(Intent.ExtraTitle)) + "\"";
				i = i.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? i;
			}
			var sb = new StringBuilder(i.Action ?? "(no action)");
			if (i.Type != null) sb.Append(" type=" + i.Type);
			if (i.DataString != null) sb.Append(" data=" + i.DataString);
			if (i.Package != null) sb.Append(" package=" + i.Package);
			var text = i.GetStringExtra(Intent.ExtraText);
			if (text != null) sb.Append(" text=\"" + OneLine(text) + "\"");
			if (e.RequestCode >= 0) sb.Append(" for-result=" + e.RequestCode);
			return sb + title;
		}

		static void AppendViews(StringBuilder sb, View root, string indent)
		{
			var printedDepth = new Stack<int>();
			foreach (var kv in Shown(root, 0))
			{
				var v = kv.Key;
				var name = v.Id != -1 && v.Id != 0 ? ResourceTable.GetName(v.Id) : null;
				if (name == "android:content") name = null;
				var text = v.ScreenText;
				var rows = v as AdapterView;
				if (name == null && string.IsNullOrEmpty(text) && rows == null) continue;
				while (printedDepth.Count > 0 && printedDepth.Peek() >= kv.Value) printedDepth.Pop();
				sb.Append(indent + new string(' ', 2 * printedDepth.Count) + Describe(v) + "\n");
				printedDepth.Push(kv.Value);
			}
		}

		static string Describe(View v)
		{
			var sb = new StringBuilder("view " + v.GetType().Name);
			var name = v.Id != -1 && v.Id != 0 ? ResourceTable.GetName(v.Id) : null;
			if (name != null) sb.Append(" #" + name);
			var text = v.ScreenText;
			if (!string.IsNullOrEmpty(text)) sb.Append(" \"" + OneLine(text) + "\"");
			if (v is CompoundButton cb) sb.Append(cb.Checked ? " checked" : " unchecked");
			if (!v.Enabled) sb.Append(" disabled");
			if (v.Alpha < 0.01f) sb.Append(" alpha=0");
			if (v is ProgressBar pb) sb.Append(" progress=" + pb.Progress + "/" + pb.Max);
			if (v is ImageView iv && iv.Drawable != null)
			{
				var d = iv.Drawable;
				sb.Append(" image=" + (d.ResourceName ?? (d is Android.Graphics.Drawables.BitmapDrawable bd && bd.Bitmap != null ? "bitmap" : d.GetType().Name)));
			}
			if (v is AdapterView list) sb.Append(" rows=" + (list.ChildCount == 0 ? "none" : list.FirstVisiblePosition + ".." + list.LastVisiblePosition) + "/" + list.Count);
			return sb.ToString();
		}
	}
}
