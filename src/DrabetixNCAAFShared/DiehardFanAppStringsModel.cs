/*
 * Adds six public text fields to the base strings model; the Preserve mark with AllMembers asks
 * for every field on the type to be kept.
 */
using System;
using SelreBex.ValdaLio.Content;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
	[Preserve(AllMembers = true)]
	public class DiehardFanAppStringsModel : AppStringsModel
	{
		public String aboutBodyText;
		public String shareSuccessTitle;
		public String logoLine1;
		public String logoLine2;
		public String seeOurLineupText;
		public String teamSelectText;
	}
}
