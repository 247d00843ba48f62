/*
 * A vertical strip of section labels beside a list; touching or dragging on it scrolls the list to
 * that section. XML attributes give its background, text colour, size and optional asset font.
 * SetListView takes the labels from the list adapter, which must implement ISectionIndexer. OnDraw
 * and OnTouchEvent both split the height minus BOTTOM_PADDING evenly among those labels.
 * SetListView must run before the strip is drawn or touched, since both read _Sections.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SelreBex.GarreRio
{
    public class TeamsAlphabeticalIndexer : View
    {
        private ISectionIndexer _SectionIndexer = null;
        private ListView _List = null;
        private Paint _Paint;
        private string[] _Sections = null;

        private const int BOTTOM_PADDING = 10;

        public TeamsAlphabeticalIndexer(Context context) : base(context)
        {
            Init(null);
        }

        public TeamsAlphabeticalIndexer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(attrs);
        }

        public TeamsAlphabeticalIndexer(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(attrs);
        }

        /// <summary>
        /// Defaults when an attribute is missing: gray background, black text and size 20. A view
        /// created from code gets no background and default paint settings. The font name is looked
        /// up under the assets "fonts/" folder.
        /// </summary>
        private void Init(IAttributeSet attrs)
        {
            _Paint = new Paint();
            _Paint.TextAlign = Paint.Align.Center;

            if (attrs != null)
            {
                TypedArray array = Context.ObtainStyledAttributes(attrs, Resource.Styleable.TeamsAlphabeticalIndexer);

                Color backgroundColor = array.GetColor(Resource.Styleable.TeamsAlphabeticalIndexer_backgroundColor, (int)Color.Gray);
                Background = new ColorDrawable(backgroundColor);

                Color textColor = array.GetColor(Resource.Styleable.TeamsAlphabeticalIndexer_textColor, (int)Color.Black);
                _Paint.Color = textColor;

                float textSize = array.GetDimension(Resource.Styleable.TeamsAlphabeticalIndexer_textSize, 20);
                _Paint.TextSize = textSize;

                string font = array.GetString(Resource.Styleable.TeamsAlphabeticalIndexer_textFont);
                if (font != null)
                {
                    Typeface typeface = Typeface.CreateFromAsset(this.Context.Assets, @"fonts/" + font);
                    _Paint.SetTypeface(typeface);
                }
                
                array.Recycle();
            }
        }

        public void SetListView(ListView listView)
        {
            _List = listView;
            // The cast throws if the adapter does not implement ISectionIndexer.
            _SectionIndexer = (ISectionIndexer)listView.Adapter;
            var sections = _SectionIndexer.GetSections();
            _Sections = new string[sections.Length];

            for (int i = 0; i < sections.Length; i++)
            {
                _Sections[i] = sections[i].ToString();
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);

            int y = (int)e.GetY();
            // Example: height 510 gives a padded height of 500. With 25 sections, y = 210 maps to
            // 10.5, truncated to section 10. A y below the padded height maps to a section index
            // at or past the end. The adapter then returns the total row count.
            var currentSection = (float)y / GetPaddedHeight() * _Sections.Length;

            if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
            {
                if (_SectionIndexer == null)
                {
                    _SectionIndexer = _List.Adapter as ISectionIndexer;
                }

                int position = _SectionIndexer.GetPositionForSection((int)currentSection);
                if (position == -1)
                {
                    // The event is consumed either way, so every following move keeps coming to
                    // this view.
                    return true;
                }
                _List.SetSelection(position);
            }


            return true;
        }

 

        protected override void OnDraw(Canvas canvas)
        {
            int paddedHeight = GetPaddedHeight();
            // Each label sits at the bottom of its slot. With a padded height of 500 and 25
            // sections, the baselines fall at 20, 40, and so on up to 500. The paint's centre
            // alignment puts each label in the middle of the width.
            float sectionHeight = (float)paddedHeight / _Sections.Length;
            float centerX = MeasuredWidth / 2;
            for (int i = 0; i < _Sections.Length; i++)
            {
                canvas.DrawText(_Sections[i], centerX, sectionHeight + i * sectionHeight, _Paint);
            }
            base.OnDraw(canvas);
        }

        private int GetPaddedHeight()
        {
            return Height - BOTTOM_PADDING;
        }
    }
}
