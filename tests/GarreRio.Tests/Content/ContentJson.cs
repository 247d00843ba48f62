/*
 * Fixture JSON written with its quirks on purpose: items out of order, keys the converters rename,
 * a colour without '#', an unparsable colour, missing flags, and a look variant that names no
 * mask. The manifest is assembled from Mask, so every thumbnail and zip URL sits under one files
 * root that a test server can answer.
 */
using SelreBex.ValdaLio.Content;

namespace GarreRio.Tests.Content
{
	/// <summary>The league and a team manifest in the shape the backend serves them.</summary>
	static class ContentJson
	{
		/// <summary>
		/// A subclass with a field the base model lacks, showing that the converter fills fields of
		/// whatever the factory returns.
		/// </summary>
		public class TestAppStrings : AppStringsModel
		{
			public string logoLine1;
		}

		public class TestAppStringsFactory : IAppStringsModelFactory
		{
			public AppStringsModel CreateAppStringsModel()
			{
				return new TestAppStrings();
			}
		}

		/// <summary>
		/// Conferences and teams are listed out of order (Prairie 2 comes before Coastal 1). FAN
		/// has no colour and isReal false, and PLT has no isReal key.
		/// </summary>
		public const string League = @"{
  ""name"": ""College Football"", ""code"": ""NCAAF"", ""thumbnail"": ""http://h/ncaaf.png"",
  ""conferences"": [
    { ""_id"": ""conf-pra"", ""name"": ""Prairie"", ""order"": 2, ""code"": ""PRA"", ""backgroundColor"": ""#FF00FF00"",
      ""teams"": [
        { ""_id"": ""team-fan"", ""name"": ""Fan Favorites"", ""order"": 4, ""code"": ""FAN"", ""isReal"": false },
        { ""_id"": ""team-plt"", ""name"": ""Plains Tech"", ""order"": 0, ""code"": ""PLT"", ""backgroundColor"": ""#9E1B32"" } ] },
    { ""_id"": ""conf-cst"", ""name"": ""Coastal"", ""order"": 1, ""code"": ""CST"", ""backgroundColor"": ""1E3A5F"",
      ""teams"": [
        { ""_id"": ""team-hrb"", ""name"": ""Harbor State"", ""order"": 1, ""code"": ""HRB"", ""isReal"": true,
          ""shareSubject"": ""Harbor subject"", ""backgroundColor"": ""not a colour"" },
        { ""_id"": ""team-bay"", ""name"": ""Bayview"", ""order"": 2, ""code"": ""BAY"", ""isReal"": true } ] } ],
  ""localizations"": { ""shareCaption"": ""Game face on!"", ""shareSubject"": ""My game face"",
    ""shareMessage"": ""Check it out"", ""logoLine1"": ""DIE-HARD"" }
}";

		static string Mask(string id, string name, int order, string category, string tech, string techType, string packageType, string productId, string files)
		{
			return string.Format(@"{{ ""_id"": ""{0}"", ""name"": ""{1}"", ""order"": {2}, ""category"": ""{3}"", ""tech"": ""{4}"", ""techType"": ""{5}"",
  ""packageType"": ""{6}"", ""productId"": {7}, ""thumbnail"": ""{8}/thumbs/{0}.png"", ""source"": ""{8}/masks/{0}.zip"", ""triggers"": [] }}",
				id, name, order, category, tech, techType, packageType, productId == null ? "null" : "\"" + productId + "\"", files);
		}

		/// <summary>The Harbor State manifest; mask files are under {files}/masks/{id}.zip.</summary>
		public static string Manifest(string files)
		{
			// Pro Pack is listed first with order 2. look-gameday names m-tint, m-war from the
			// other pack, and m-gone, which no pack has. Stripes and Cheeks share order 2, and
			// Team Tint sits in the filter category.
			return @"{
  ""team"": { ""_id"": ""team-hrb"", ""name"": ""Harbor State"", ""order"": 1, ""code"": ""HRB"",
    ""shareCaption"": ""Harbor caption"", ""shareSubject"": ""Harbor subject"", ""shareMessage"": ""Harbor message"" },
  ""categories"": [
    { ""_id"": ""cat-cheers"", ""name"": ""Cheers"", ""order"": 3, ""type"": ""animation"", ""renderOrder"": 2 },
    { ""_id"": ""cat-face"", ""name"": ""Face Paint"", ""order"": 1, ""type"": ""mask"", ""renderOrder"": 1 },
    { ""_id"": ""cat-filters"", ""name"": ""Color Filters"", ""order"": 2, ""type"": ""filter"", ""renderOrder"": 0 } ],
  ""contentPacks"": [
    { ""_id"": ""pack-pro"", ""name"": ""Pro Pack"", ""order"": 2, ""packageType"": ""purchase"", ""productId"": ""com.test.propack"",
      ""price"": 0.99, ""formattedPrice"": ""$0.99"", ""looks"": [],
      ""masks"": [ " + Mask("m-war", "War Paint", 1, "cat-face", "war", "imbin", "purchase", "com.test.propack", files) + @" ] },
    { ""_id"": ""pack-free"", ""name"": ""Basics"", ""order"": 1, ""packageType"": ""free"",
      ""looks"": [ { ""_id"": ""look-gameday"", ""variants"": [ ""m-tint"", ""m-war"", ""m-gone"" ] } ],
      ""masks"": [ "
				+ Mask("m-stripes", "Stripes", 2, "cat-face", "stripes", "imbin", "free", null, files) + ", "
				+ Mask("m-tint", "Team Tint", 1, "cat-filters", "tint", "osg", "free", null, files) + ", "
				+ Mask("m-cheeks", "Cheeks", 2, "cat-face", "cheeks", "imbin", "free", null, files) + @" ] } ]
}";
		}
	}
}
