/*
 * A Button that draws its text in a font file from the app's fonts asset folder. The font is named
 * either by the font attribute of the CustomFontTextView styleable in XML or by a later call to
 * SetFont.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace SelreBex.GarreRio
{
    public class CustomFontButtonView : Button
    {
        public CustomFontButtonView (Context context) : base(context)
        {
            Init (null);
        }

        public CustomFontButtonView (Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init (attrs);
        }

        public CustomFontButtonView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init (attrs);
        }

        public void SetFont(string fontName){
            // The name is appended to the fonts/ prefix, so it must be the exact asset file name,
            // including its extension.
            var tf = Android.Graphics.Typeface.CreateFromAsset (Context.Assets, "fonts/" + fontName);
            SetTypeface (tf, Android.Graphics.TypefaceStyle.Normal);
        }

        void Init(IAttributeSet attrs){
            if (attrs != null) {
                // The styled attributes are recycled after reading, whether or not a font was
                // given. Subpixel text is only turned on when the XML names a font.
                var ta = Context.ObtainStyledAttributes (attrs, Resource.Styleable.CustomFontTextView);
                String fontPath = ta.GetString (Resource.Styleable.CustomFontTextView_font);
                if (fontPath != null) {
                    SetFont (fontPath);
                    Paint.SubpixelText = true;
                }
                ta.Recycle ();
            }
        }
    }
}
