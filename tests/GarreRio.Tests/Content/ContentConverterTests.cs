/*
 * Deserialises the ContentJson fixtures through the two converters. It checks what they add beyond
 * plain mapping: renamed localisation keys, colour parsing with a fallback, default flags,
 * sorting, look resolution across packs, back-links from masks to packs, and failure when a
 * required key is missing.
 */
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using SelreBex.ProductManagerXamarin;
using SelreBex.ValdaLio.Content;
using Xunit;

namespace GarreRio.Tests.Content
{
	/// <summary>
	/// The league and manifest converters: what the screens read comes out of these, linked and in
	/// display order.
	/// </summary>
	public class ContentConverterTests
	{
		[Fact]
		public void LeagueFillsTheAppsOwnStringsModelAndParsesColours()
		{
			var league = JsonConvert.DeserializeObject<LeagueModel>(ContentJson.League,
				new LeagueModelConverter(new ContentJson.TestAppStringsFactory()));

			// appStrings is whatever the factory made, so the converter also fills logoLine1 on
			// the subclass. shareSubject and shareMessage land in shareEmailSubject and
			// shareEmailBody.
			var strings = Assert.IsType<ContentJson.TestAppStrings>(league.appStrings);
			Assert.Equal("DIE-HARD", strings.logoLine1);
			Assert.Equal("My game face", strings.shareEmailSubject);
			Assert.Equal("Check it out", strings.shareEmailBody);

			var prairie = league.conferences.Single(c => c.code == "PRA");
			var coastal = league.conferences.Single(c => c.code == "CST");
			// Eight digits are read as ARGB, so #FF00FF00 is alpha 255, red 0, green 255, blue 0.
			// ToArgb is compared because Color equality also weighs how the colour was made, not
			// only its value.
			Assert.Equal(Color.FromArgb(255, 0, 255, 0).ToArgb(), prairie.BackgroundColor.ToArgb());
			// Six digits are an opaque colour, for a conference and for a team.
			Assert.Equal(Color.FromArgb(255, 0x1E, 0x3A, 0x5F).ToArgb(), coastal.BackgroundColor.ToArgb());
			// PLT's #9E1B32 carries a '#' and CST's 1E3A5F does not, and both parse.
			Assert.Equal(Color.FromArgb(255, 0x9E, 0x1B, 0x32).ToArgb(), prairie.teams.Single(t => t.code == "PLT").BackgroundColor.ToArgb());

			var harbor = coastal.teams.Single(t => t.code == "HRB");
			Assert.Equal("Harbor subject", harbor.shareEmailSubject);
			// HRB's "not a colour" falls back to Color.Blue.
			Assert.Equal(Color.Blue, harbor.BackgroundColor);
			// PLT has no isReal key and comes out real, while FAN's explicit false is kept.
			Assert.True(prairie.teams.Single(t => t.code == "PLT").isReal);
			Assert.False(prairie.teams.Single(t => t.code == "FAN").isReal);
		}

		[Fact]
		public void ManifestIsLinkedAndSorted()
		{
			var manifest = JsonConvert.DeserializeObject<ManifestModel>(ContentJson.Manifest("http://h/files"), new ManifestModelConverter());

			Assert.Equal(new[] { "cat-face", "cat-filters", "cat-cheers" }, manifest.categories.Select(c => c.id));
			Assert.Equal(new[] { "pack-free", "pack-pro" }, manifest.contentPacks.Select(p => p.id));
			// pack-free comes first even though it is listed second, because its order 1 is lower
			// than the pro pack's 2.
			var free = manifest.contentPacks[0];
			var pro = manifest.contentPacks[1];
			Assert.Equal(ProductType.Downloadable, free.productType);
			Assert.Equal(ProductType.Purchasable, pro.productType);
			// The mask's own packageType "purchase" maps to Purchasable, just as the pack's "free"
			// maps to Downloadable.
			Assert.Equal(ProductType.Purchasable, pro.masks[0].productType);
			Assert.Equal("com.test.propack", pro.productId);

			// By order, then by name.
			Assert.Equal(new[] { "Team Tint", "Cheeks", "Stripes" }, free.masks.Select(m => m.name));
			// Look variants resolve across packs; an unknown id is dropped.
			Assert.Equal(new[] { "m-tint", "m-war" }, free.looks[0].masks.Select(m => m.id));
			// Masks in the "Filters" category are effects.
			Assert.Equal(new[] { true, false, false }, free.masks.Select(m => m.isEffect));
			Assert.Same(free, free.masks[0].pack.Target);
			Assert.Equal("http://h/files/masks/m-tint.zip", free.masks[0].source);
			Assert.Equal("http://h/files/thumbs/m-tint.png", free.masks[0].thumbnailUrl);
			Assert.Equal("Harbor caption", manifest.team.shareCaption);
		}

		[Fact]
		public void ManifestWithoutCategoriesOrLookVariantsFails()
		{
			// Renaming the key leaves the manifest first without categories, then without look
			// variants. Any exception satisfies the test.
			var noCategories = ContentJson.Manifest("http://h").Replace("\"categories\"", "\"nocategories\"");
			Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<ManifestModel>(noCategories, new ManifestModelConverter()));
			var noVariants = ContentJson.Manifest("http://h").Replace("\"variants\"", "\"novariants\"");
			Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<ManifestModel>(noVariants, new ManifestModelConverter()));
		}
	}
}
