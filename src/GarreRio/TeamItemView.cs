/*
 * A list row for one team: a thumbnail loaded from a URL and the school name. It is meant to be
 * inflated from a layout. OnFinishInflate looks up the child views that SetTeam later fills, so
 * SetTeam needs a view that has finished inflating.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.ValdaLio.Content;
using Java.Lang;

namespace SelreBex.GarreRio
{
    public class TeamItemView : RelativeLayout
    {
        private NetworkImageView ThumbnailImageView;
        private TextView NameLabel;
        private TeamModel _Team;
        private Context _Context;

        public TeamItemView(Context context)
            : base(context)
        {
            Initialize(context);
        }

        public TeamItemView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize(context);
        }

        public TeamItemView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// All three constructors only store the context, which SetTeam needs to resolve colour
        /// resources.
        /// </summary>
        private void Initialize(Context context)
        {
            _Context = context;
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            ThumbnailImageView = FindViewById<NetworkImageView>(Resource.Id.ITEM_TEAM_THUMBNAIL);
            NameLabel = FindViewById<TextView>(Resource.Id.ITEM_TEAM_NAME);
        }

        /// <summary>
        /// Fills the row and installs a state-based background. Selected, activated and pressed all
        /// use the BackgroundTeamBoxPressed colour. The given colour is the default.
        /// </summary>
        public void SetTeam(TeamModel team, System.Drawing.Color backgroundColor)
        {
            _Team = team;

            NameLabel.Text = _Team.school.ToUpper();

            var stateListDrawable = new StateListDrawable();
            stateListDrawable.AddState(new int[] { Android.Resource.Attribute.StateSelected },
                new ColorDrawable(new Android.Graphics.Color(ContextCompat.GetColor(_Context, Resource.Color.BackgroundTeamBoxPressed))));
            stateListDrawable.AddState(new int[] { Android.Resource.Attribute.StateActivated },
                new ColorDrawable(new Android.Graphics.Color(ContextCompat.GetColor(_Context, Resource.Color.BackgroundTeamBoxPressed))));
            stateListDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed },
                new ColorDrawable(new Android.Graphics.Color(ContextCompat.GetColor(_Context, Resource.Color.BackgroundTeamBoxPressed))));
            // The empty state set matches any state, and a StateListDrawable uses the first
            // matching entry, so this fallback has to be added last. Only R, G and B are copied,
            // so the background is always fully opaque.
            stateListDrawable.AddState(new int[0], new ColorDrawable(new Android.Graphics.Color(backgroundColor.R, backgroundColor.G, backgroundColor.B)));
            this.Background = stateListDrawable;

            ThumbnailImageView.Url = _Team.thumbnailUrl;
            ThumbnailImageView.Visibility = ViewStates.Visible;
        }
    }
}
