/*
 * Builds the values in AboutTheme once, when a ThemeManager is constructed, by switching on the
 * app flavor constant. Each of the four handled flavors gets a fresh AboutTheme holding a
 * light-or-dark flag, a partly transparent background color, a text color, and a font, point size
 * and kerning for each of two logo lines. The fonts are named by the static .otf file-name fields.
 * A flavor that matches none of the cases leaves AboutTheme null.
 */
using System.Drawing;

namespace SelreBex.DrabetixNCAAFShared
{
    /// <summary>
    /// Plain holder of public, mutable fields. ThemeManager fills it through an object initializer.
    /// </summary>
    public class AboutTheme
    {
        /// <summary>
        /// True only for OlympicsRio among the cases set in ThemeManager.
        /// </summary>
        public bool LightTheme;
        /// <summary>
        /// The alpha channel matters here: an alpha of 204 gives black at 204/255, or 80% opacity,
        /// and an alpha of 242 gives about 95%.
        /// </summary>
        public Color BackgroundColor;
        public Color TextColor;
        // First Line
        public string LogoLine1FontName;
        public float LogoLine1PointSize;
        /// <summary>
        /// Across the flavors these values run from -0.06 up to 1, so negative values occur.
        /// </summary>
        public float LogoLine1Kerning;
        // Second Line
        public string LogoLine2FontName;
        public float LogoLine2PointSize;
        public float LogoLine2Kerning;
    }

    public class ThemeManager
    {
        /// <summary>
        /// Only ConfigureTheme assigns this, during construction.
        /// </summary>
        public AboutTheme AboutTheme { get; private set; }

        // Font names
        // Regular Font
        public static readonly string DrabetixProRegularFontName = "DrabetixProReg.otf";
        /// <summary>
        /// These hold font file names with their extension, not family names.
        /// </summary>
        public static readonly string DrabetixProRegularCondensedFontName = "DrabetixProRegCnd.otf";
        public static readonly string DrabetixProMediumExtendedFontName = "DrabetixProMediumExtd.otf";
        public static readonly string DrabetixProBoldFontName = "DrabetixProBold.otf";
        public static readonly string DrabetixProBoldCondensedFontName = "DrabetixProBoldCnd.otf";
        public static readonly string DrabetixProExtraBoldCondensedFontName = "DrabetixProXBoldCnd.otf";

        public ThemeManager()
        {
            // Runs in the constructor, so AboutTheme is already set, or left null, by the time a
            // caller can read it.
            ConfigureTheme();
        }

        private void ConfigureTheme()
        {
            // There is no default branch, so any other flavor leaves AboutTheme null.
            switch (DrabetixNCAAFSharedConstants.Constants.AppFlavor) {

                case AppFlavor.DieHardFan:
                    // Both logo lines share a 12pt size and a kerning of 1 and differ only in
                    // weight, regular against bold.
                    AboutTheme = new AboutTheme {

                        LightTheme = false,
                        BackgroundColor = Color.FromArgb(204, Color.Black),
                        TextColor = Color.White,
                        LogoLine1FontName = DrabetixProRegularFontName,
                        LogoLine1PointSize = 12f,
                        LogoLine1Kerning = 1f,
                        LogoLine2FontName = DrabetixProBoldFontName,
                        LogoLine2PointSize = 12f,
                        LogoLine2Kerning = 1f
                    };
                    break;

                case AppFlavor.MexicanNationalTeam:
                    AboutTheme = new AboutTheme {

                        LightTheme = false,
                        BackgroundColor = Color.FromArgb(204, Color.Black),
                        TextColor = Color.White,
                        LogoLine1FontName = DrabetixProRegularFontName,
                        LogoLine1PointSize = 10f,
                        LogoLine1Kerning = 0.03f,
                        LogoLine2FontName = DrabetixProBoldFontName,
                        LogoLine2PointSize = 12f,
                        LogoLine2Kerning = -0.005f
                    };
                    break;

                case AppFlavor.OlympicsRio:
                    // This is the only light case: white at alpha 242 with black text, and one
                    // condensed font for both lines.
                    AboutTheme = new AboutTheme {

                        LightTheme = true,
                        BackgroundColor = Color.FromArgb(242, Color.White),
                        TextColor = Color.Black,
                        LogoLine1FontName = DrabetixProRegularCondensedFontName,
                        LogoLine1PointSize = 13f,
                        LogoLine1Kerning = 0.1f,
                        LogoLine2FontName = DrabetixProRegularCondensedFontName,
                        LogoLine2PointSize = 13f,
                        LogoLine2Kerning = 0.1f
                    };
                    break;

                case AppFlavor.OlympicsNations:
                    // Uses the same 242 alpha as OlympicsRio, but on black, with negative kerning
                    // on both lines.
                    AboutTheme = new AboutTheme {

                        LightTheme = false,
                        BackgroundColor = Color.FromArgb(242, Color.Black),
                        TextColor = Color.White,
                        LogoLine1FontName = DrabetixProMediumExtendedFontName,
                        LogoLine1PointSize = 14.33f,
                        LogoLine1Kerning = -0.06f,
                        LogoLine2FontName = DrabetixProMediumExtendedFontName,
                        LogoLine2PointSize = 14.33f,
                        LogoLine2Kerning = -0.04f
                    };
                    break;
            }
        }
    }
}
