// Stand-in for Android's Android.Net.Uri: an immutable URI reference (web URLs and file: paths).
namespace Android.Net
{
	public partial class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string _Text;
		readonly System.Uri _Parsed;

		Uri(string text)
		{
			_Text = text;
			System.Uri.TryCreate(text, System.UriKind.Absolute, out _Parsed);
		}

		public static Uri Parse(string uriString)
		{
			// A null string throws ArgumentNullException here, where Android throws
			// NullPointerException.
			if (uriString == null)
				throw new System.ArgumentNullException("uriString");
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
		}

		/// <summary>Percent-encodes everything but letters, digits and _-!.~'()*, as Uri.encode does.</summary>
		public static string Encode(string s)
		{
			if (s == null)
				return null;
			var builder = new System.Text.StringBuilder();
			foreach (var b in System.Text.Encoding.UTF8.GetBytes(s)) {
				var c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "_-!.~'()*".IndexOf(c) >= 0)
					builder.Append(c);
				else
					builder.Append('%').Append(b.ToString("X2"));
			}
			return builder.ToString();
		}

		public string Scheme
		{
			get {
				var colon = _Text.IndexOf(':');
				return colon > 0 ? _Text.Substring(0, colon) : null;
			}
		}

		public string Host
		{
			get { return _Parsed == null ? null : _Parsed.Host; }
		}

		/// <summary>
		/// Text that is not an absolute URI gives null here, while Android still returns the path
		/// of a relative reference such as foo/bar.
		/// </summary>
		public string Path
		{
			get { return _Parsed == null ? null : System.Uri.UnescapeDataString(_Parsed.AbsolutePath); }
		}

		public string Query
		{
			get { return _Parsed == null || _Parsed.Query.Length == 0 ? null : System.Uri.UnescapeDataString(_Parsed.Query.Substring(1)); }
		}

		public override string ToString()
		{
			return _Text;
		}

		public override bool Equals(object obj)
		{
			var other = obj as Uri;
			return other != null && other._Text == _Text;
		}

		public override int GetHashCode()
		{
			return _Text.GetHashCode();
		}
	}
}
