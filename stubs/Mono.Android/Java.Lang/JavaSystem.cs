// Stand-in for Android's Java.Lang.JavaSystem (java.lang.System): time, GC.
using System;
using System.Diagnostics;

namespace Java.Lang
{
	public static partial class JavaSystem
	{
		public static long NanoTime()
		{
			return (long)(Stopwatch.GetTimestamp() * (1000000000.0 / Stopwatch.Frequency));
		}

		public static void Gc()
		{
			GC.Collect();
		}
	}
}

namespace Java.Lang
{
	/// <summary>java.lang.String.format for the specifiers Android string resources use (%s, %d, %1$s...).</summary>
	public static partial class JavaFormat
	{
		static readonly System.Text.RegularExpressions.Regex Specifier =
			new System.Text.RegularExpressions.Regex(@"%(?:(\d+)\$)?([sdf%n])");

		public static string Format(string format, params object[] args)
		{
			int next = 0;
			return Specifier.Replace(format, m => {
				var conversion = m.Groups[2].Value;
				if (conversion == "%")
					return "%";
				if (conversion == "n")
					return "\n";
				int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				// A missing argument prints null here, while java.lang.String.format throws
				// MissingFormatArgumentException.
				var arg = args != null && index < args.Length ? args[index] : null;
				// %f prints plain ToString text here, without the six decimals Java gives it.
				return arg == null ? "null" : System.Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
			});
		}
	}
}
