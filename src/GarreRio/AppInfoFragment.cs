/*
 * Shows a read-only list of general info key/value pairs from AppInfoGeneralInfoViewManager, with
 * each row showing the key and the value side by side. OnCreate is called on the manager before
 * its items are read. Unlike the explorer, this fragment does not register as a controller and
 * does not handle taps.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using SelreBex.MiscUtilsXamarin;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.RemoteNotificationManagerXamarin;

namespace SelreBex.GarreRio
{
    public class AppInfoFragment : ListFragment
    {
        public AppInfoFragment ()
        {
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ApplicationManagerAndroid.Instance.AppInfoGeneralInfoViewManager.OnCreate ();

            ListAdapter = new AppInfoAdapter (Activity, 0, ApplicationManagerAndroid.Instance.AppInfoGeneralInfoViewManager.GeneralInfoItems);

            return base.OnCreateView (inflater, container, savedInstanceState);
        }

        public class AppInfoAdapter : ArrayAdapter
        {
            List<KeyValuePair<string, string>> _TableItems;
            Context _Context;

            public AppInfoAdapter (Context context, int resource, System.Collections.IList objects) 
                : base (context, resource, objects)
            {
                _Context = context;
                // The list must be a List<KeyValuePair<string, string>>, or the cast throws.
                _TableItems = (List<KeyValuePair<string, string>>)objects;
            }

            /// <summary>
            /// A new horizontal row is built on each call; convertView is ignored.
            /// </summary>
            public override View GetView (int position, View convertView, ViewGroup parent)
            {
                //Returns the view for a specific item on the list
                TextView keyView = new TextView (_Context);
                TextView valueView = new TextView (_Context);

                keyView.Text = _TableItems [position].Key;
                valueView.Text = _TableItems [position].Value;

                LinearLayout layout = new LinearLayout (_Context);
                layout.Orientation = Orientation.Horizontal;

                layout.AddView (keyView);
                layout.AddView (valueView);

                return layout;
            }
        }
    }
}
