// Stand-in for Android's Android.OS.Process.MyPid and KillProcess (Mono.Android): the app's process id, and
// killing a process (the app's own ends the app at once).
namespace Android.OS
{
	public static partial class Process
	{
		public static int MyPid()
		{
			return System.Environment.ProcessId;
		}

		public static void KillProcess(int pid)
		{
			System.Diagnostics.Process.GetProcessById(pid).Kill();
		}
	}
}
