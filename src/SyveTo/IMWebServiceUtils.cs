/*
 * Web service locale and platform values; underscores in the locale become hyphens, so en_US gives
 * en-US.
 */
using System;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.SyveTo
{
	public static class IMWebServiceUtils
	{
		public static String GetLocale()
		{
            return MiscUtils.GetLocale().Replace('_', '-');
		}

        public static string GetPlatform()
        {
            return "Android";
        }
	}
}
