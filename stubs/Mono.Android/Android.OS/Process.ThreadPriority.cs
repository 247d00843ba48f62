// Stand-in for Android's Android.OS.Process (Mono.Android): thread priorities.
namespace Android.OS
{
	/// <summary>Linux nice values Android gives its thread classes.</summary>
	public enum ThreadPriority
	{
		Audio = -16,
	}

	public static partial class Process
	{
		/// <summary>Sets the calling thread's priority, mapped onto the runtime's thread priorities.</summary>
		public static void SetThreadPriority(ThreadPriority priority)
		{
			int nice = (int)priority;
			System.Threading.Thread.CurrentThread.Priority = nice <= -16 ? System.Threading.ThreadPriority.Highest
				: nice < 0 ? System.Threading.ThreadPriority.AboveNormal
				: nice == 0 ? System.Threading.ThreadPriority.Normal
				: nice < 19 ? System.Threading.ThreadPriority.BelowNormal
				: System.Threading.ThreadPriority.Lowest;
		}
	}
}
