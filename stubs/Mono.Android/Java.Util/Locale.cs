// Stand-in for Android's Java.Util.Locale (java.util.Locale): language and country.
namespace Java.Util
{
	public partial class Locale : Java.Lang.Object
	{
		public static readonly Locale Us = new Locale("en", "US");

		public Locale(string language)
			: this(language, string.Empty)
		{
		}

		public Locale(string language, string country)
		{
			Language = (language ?? string.Empty).ToLowerInvariant();
			Country = (country ?? string.Empty).ToUpperInvariant();
		}

		public string Language { get; private set; }

		public string Country { get; private set; }

		/// <summary>As java.util.Locale: "en_US", or the language alone when there is no country.</summary>
		public override string ToString()
		{
			if (Country.Length == 0)
				return Language;
			return Language + "_" + Country;
		}
	}
}
