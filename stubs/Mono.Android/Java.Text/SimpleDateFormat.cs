// Stand-in for Android's Java.Text.SimpleDateFormat (java.text.SimpleDateFormat): formats a date with a
// pattern in the device's time zone. Pattern letters y, M, d, H, m, s mean the same as in .NET; S (milliseconds)
// becomes f, and text in single quotes is copied.
namespace Java.Text
{
	public partial class SimpleDateFormat : Java.Lang.Object
	{
		readonly string _Pattern;
		readonly System.Globalization.CultureInfo _Culture;

		public SimpleDateFormat(string pattern, Java.Util.Locale locale)
		{
			_Pattern = pattern;
			_Culture = new System.Globalization.CultureInfo(locale.Country.Length == 0 ? locale.Language : locale.Language + "-" + locale.Country);
		}

		public string Format(Java.Util.Date date)
		{
			var format = new System.Text.StringBuilder();
			bool quoted = false;
			foreach (char c in _Pattern) {
				if (c == '\'') {
					quoted = !quoted;
					format.Append(c);
				} else if (!quoted && c == 'S') {
					format.Append('f');
				} else if (!quoted && !char.IsLetter(c) && c != ' ') {
					format.Append('\\').Append(c);
				} else {
					format.Append(c);
				}
			}
			return date.Time.LocalDateTime.ToString(format.ToString(), _Culture);
		}
	}
}
