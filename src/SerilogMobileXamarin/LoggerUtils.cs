using System;
using System.IO;
using System.Linq;

namespace SelreBex.SerilogMobileXamarin
{
	public static class LoggerUtils
	{
		/// <summary>
		/// The content of the newest log file that the rolling file sink wrote in logsDirectory with
		/// logFilenameFormat ("Log-{Date}.log"), or an empty string when there is none.
		/// </summary>
		public static string LatestLogContent(string logsDirectory, string logFilenameFormat)
		{
			if (!Directory.Exists(logsDirectory)) {
				return "";
			}
			var pattern = logFilenameFormat.Replace("{Date}", "*");
			var latest = new DirectoryInfo(logsDirectory).GetFiles(pattern).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
			if (latest == null) {
				return "";
			}
			using (var stream = new FileStream(latest.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream)) {
				return reader.ReadToEnd();
			}
		}
	}
}
