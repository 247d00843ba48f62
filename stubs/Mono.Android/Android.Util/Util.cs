// Stand-in for Android's Android.Util: the system log (written to standard error), the display
// metrics of the phone, and the attribute set a layout hands to a view.
using System;

namespace Android.Util
{
	public enum LogPriority
	{
		Verbose = 2,
		Debug = 3,
		Info = 4,
		Warn = 5,
		Error = 6,
		Assert = 7,
	}

	public static partial class Log
	{
		static readonly object _Lock = new object();

		static int Write(LogPriority priority, string tag, string message)
		{
			var line = priority.ToString().Substring(0, 1) + "/" + tag + ": " + message;
			lock (_Lock)
				Console.Error.WriteLine(line);
			return line.Length;
		}

		// Xamarin's overloads format as string.Format does.
		static string Format(string format, object[] args)
		{
			if (args == null || args.Length == 0)
				return format;
			return string.Format(format, args);
		}

		public static int Verbose(string tag, string format, params object[] args) { return Write(LogPriority.Verbose, tag, Format(format, args)); }
		public static int Debug(string tag, string format, params object[] args) { return Write(LogPriority.Debug, tag, Format(format, args)); }
		public static int Info(string tag, string format, params object[] args) { return Write(LogPriority.Info, tag, Format(format, args)); }
		public static int Warn(string tag, string format, params object[] args) { return Write(LogPriority.Warn, tag, Format(format, args)); }
		public static int Error(string tag, string format, params object[] args) { return Write(LogPriority.Error, tag, Format(format, args)); }
	}

	public partial interface IAttributeSet : Android.Runtime.IJavaObject
	{
	}

	/// <summary>The phone's screen: 1080x2160 at 440 dpi (density 2.75), as a Pixel 3.</summary>
	public partial class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels = 1080;
		public int HeightPixels = 2160;
		public float Density = 2.75f;
	}
}
