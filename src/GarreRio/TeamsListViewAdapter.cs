/*
 * Adapts a team list for a ListView and groups it into lettered sections for the side indexer. The
 * constructor buckets real teams by the first letter of the upper-cased school name and puts every
 * non-real team under OtherSchoolsSectionTitle. It sorts the bucket titles and moves the "other"
 * title to the end. Section lookups add up bucket sizes in that order. They only match list rows
 * when _Teams is already ordered the same way. IsEnabled and GetView switch between a selectable
 * list and a numbered ranking list.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Serilog;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.ValdaLio.Content;

namespace SelreBex.GarreRio
{
    public class TeamsListViewAdapter : BaseAdapter<TeamModel>, ISectionIndexer
    {
        private bool _AllowSelection;
        private readonly Activity _Context; 
        private readonly Dictionary<string, List<TeamModel>> _TeamsDict = new Dictionary<string, List<TeamModel>>();
        private readonly List<string> _SectionsTitles;
        private readonly Java.Lang.String[] _Sections;
        private readonly List<TeamModel> _Teams;

        public TeamsListViewAdapter(Activity context, List<TeamModel> teams, bool allowSelection)
        {
            _Context = context;
            _Teams = teams;
            _AllowSelection = allowSelection;

            foreach (var team in teams)
            {
                // A real team with school "alabama" goes under "A".
                var letter = (team.isReal) ? team.school.ToUpper().Substring(0, 1) : TeamsViewManager.OtherSchoolsSectionTitle;
                if(_TeamsDict.TryGetValue(letter, out List<TeamModel> letterTeams))
                {
                    letterTeams.Add(team);
                }
                else
                {
                    letterTeams = new List<TeamModel>();
                    letterTeams.Add(team);
                    _TeamsDict.Add(letter, letterTeams);
                }
            }

            _SectionsTitles = new List<string>(_TeamsDict.Keys);
            // Uses string.CompareTo, a culture-aware comparison, not an ordinal one.
            _SectionsTitles.Sort(delegate (string t1, string t2) {
                return t1.CompareTo(t2);
            });

            // Moved last whatever its sort position, so the "other" teams form the final section.
            var otherIndex = _SectionsTitles.IndexOf(TeamsViewManager.OtherSchoolsSectionTitle);
            if (otherIndex >= 0)
            {
                _SectionsTitles.RemoveAt(otherIndex);
                _SectionsTitles.Add(TeamsViewManager.OtherSchoolsSectionTitle);
            }

            _Sections = _SectionsTitles.ConvertAll(k => new Java.Lang.String(k)).ToArray();
        }

        #region BaseAdapter<TeamModel>

        public override long GetItemId(int position)
        {
            return position;
        }

        public override TeamModel this[int index]
        {
            get
            {
                return _Teams[index];
            }
        }

        public override int Count
        {
            get
            {
                return _Teams.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The ItemTeam layout root must be a TeamItemView, otherwise the as-cast yields null.
            TeamItemView viewItem = (convertView ?? _Context.LayoutInflater.Inflate(Resource.Layout.ItemTeam, null)) as TeamItemView;

            var team = _Teams[position];
            // IndexOf returns the first equal team, which is position itself when the list has no
            // duplicates.
            var listIndex = _Teams.IndexOf(team);

            // Stripes alternate by row, with even rows first.
            var backgroundColor = (listIndex % 2 == 0) ? DrabetixNCAAFSharedConstants.Constants.BackgroundColorEven :
                DrabetixNCAAFSharedConstants.Constants.BackgroundColorOdd;

            // Ranking mode shows "#1", "#2" and so on, and swaps the stripe parity: row 0 gets the
            // odd colour.
            if (!_AllowSelection)
            {
                var rankingLayout = viewItem.FindViewById<RelativeLayout>(Resource.Id.ITEM_TEAM_RANKING_LAYOUT);
                rankingLayout.Visibility = ViewStates.Visible;

                var rankingLabel = viewItem.FindViewById<TextView>(Resource.Id.ITEM_TEAM_RANKING);
                rankingLabel.Text = $"#{position + 1}";

                backgroundColor = (listIndex % 2 == 1) ? DrabetixNCAAFSharedConstants.Constants.BackgroundColorEven :
                DrabetixNCAAFSharedConstants.Constants.BackgroundColorOdd;
            }
            
            viewItem.SetTeam(team, backgroundColor);

            return viewItem;
        }

        #endregion

        #region ISectionIndexer
        /// <summary>
        /// Sums the bucket sizes before sectionIndex. With A(3), B(2) and Other(4), section 2
        /// starts at row 5. Indices past the last section add nothing, so they give the total
        /// count.
        /// </summary>
        int ISectionIndexer.GetPositionForSection(int sectionIndex)
        {
            int position = 0;
            for (int index = 0; index < sectionIndex; index++)
            {
                if(index < _SectionsTitles.Count)
                {
                    position += _TeamsDict[_SectionsTitles[index]].Count;
                }
            }
            return position;
        }

        /// <summary>
        /// Subtracts bucket sizes until the remainder fits. With A(3) and B(2), row 4 becomes 1
        /// after A and lands in section 1. A row past the end returns the section count.
        /// </summary>
        int ISectionIndexer.GetSectionForPosition(int position)
        {
            int section = 0;

            foreach (var sectionTitle in _SectionsTitles)
            {
                if (position >= _TeamsDict[sectionTitle].Count)
                {
                    position -= _TeamsDict[sectionTitle].Count;
                }
                else
                {
                    return section;
                }
                section++;
            }

            return section;
        }

        Java.Lang.Object[] ISectionIndexer.GetSections()
        {
            return _Sections;
        }

        #endregion

        /// <summary>
        /// Applies to every row: when selection is off, no row responds to clicks.
        /// </summary>
        public override bool IsEnabled(int position)
        {
            return _AllowSelection;
        }
    }
}
