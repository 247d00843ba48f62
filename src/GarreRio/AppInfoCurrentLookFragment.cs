/*
 * Shows the "current look" entries as a list of key/value rows. OnCreateView first runs the view
 * manager's OnCreate and then OnEnter with this fragment. After that it builds the adapter from
 * CurrentLookItems and returns the stock ListFragment view.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    public class AppInfoCurrentLookFragment : ListFragment, IAppInfoCurrentLookViewController
    {
        /// <summary>
        /// The list passed in must really be a List&lt;KeyValuePair&lt;string, string&gt;&gt;,
        /// because the constructor casts it; otherwise construction throws.
        /// </summary>
        public class AppInfoCurrentLookAdapter : ArrayAdapter
        {
            private List<KeyValuePair<string, string>> _TableItems;
            private Context _Context;

            public AppInfoCurrentLookAdapter(Context context, int resource, System.Collections.IList objects) :
                   base(context, resource, objects)
            {
                _Context = context;
                _TableItems = (List<KeyValuePair<string, string>>)objects;
            }

            /// <summary>
            /// Builds a new horizontal row on every call, ignoring convertView: a blue key TextView
            /// followed by a value TextView.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                TextView keyView = new TextView(_Context);
                TextView valueView = new TextView(_Context);

                keyView.SetTextColor(Color.Blue);

                keyView.Text = _TableItems[position].Key;
                valueView.Text = _TableItems[position].Value;

                LinearLayout content = new LinearLayout(_Context);
                content.Orientation = Android.Widget.Orientation.Horizontal;

                content.AddView(keyView);
                content.AddView(valueView);

                return content;
            }
        }

        public AppInfoCurrentLookFragment() : base()
        {
            
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ApplicationManagerAndroid.Instance.AppInfoCurrentLookViewManager.OnCreate();
            ApplicationManagerAndroid.Instance.AppInfoCurrentLookViewManager.OnEnter(this);
            
            // Resource id 0 is never inflated, because GetView builds each row in code.
            ListAdapter = new AppInfoCurrentLookAdapter(Activity, 0, ApplicationManagerAndroid.Instance.AppInfoCurrentLookViewManager.CurrentLookItems);

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        void IAppInfoCurrentLookViewController.Dismiss()
        {
        }
    }
}
