/*
 * A TextView that draws its text in a font file from the app's fonts asset folder. The font is
 * named by the font attribute in XML or passed later to SetFont, and the same styleable is read as
 * in the custom-font button.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using System;

namespace SelreBex.GarreRio
{
    public class CustomFontTextView : TextView
    {
        public CustomFontTextView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
        {
            Init (attrs);
        }

        public CustomFontTextView (Context context, IAttributeSet attrs) : base (context, attrs)
        {
            Init (attrs);
        }

        /// <summary>
        /// An instance built in code has no attributes, so it keeps the default typeface until
        /// SetFont is called.
        /// </summary>
        public CustomFontTextView (Context context) : base (context)
        {
            Init (null);
        }

        public void SetFont(string fontName)
        {
            var tf = Android.Graphics.Typeface.CreateFromAsset (Context.Assets, "fonts/" + fontName);
            SetTypeface (tf, Android.Graphics.TypefaceStyle.Normal);
        }

        void Init(IAttributeSet attrs){
            if (attrs != null) {
                var ta = Context.ObtainStyledAttributes (attrs, Resource.Styleable.CustomFontTextView);
                String fontPath = ta.GetString (Resource.Styleable.CustomFontTextView_font);
                if (fontPath != null) {
                    // Loads the font inline instead of through SetFont, using the same fonts/ path
                    // rule. Subpixel text is enabled only on this XML path, not by SetFont.
                    var tf = Android.Graphics.Typeface.CreateFromAsset(Context.Assets, "fonts/" + fontPath);
                    SetTypeface(tf, Android.Graphics.TypefaceStyle.Normal);
                    Paint.SubpixelText = true;
                }
                ta.Recycle ();
            }
        }
    }
}
