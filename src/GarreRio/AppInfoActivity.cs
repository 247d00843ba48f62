/*
 * Hosts a set of info screens behind a navigation drawer, one screen at a time. OnCreate builds
 * the drawer list from AppInfoViewManager.AppInfoItems and creates the drawer toggle. It then
 * shows entry 0. Each tap goes through SelectItem, which maps the item's text to a fragment and
 * swaps it into the frame layout. _InfoList and the adapter read the same array, so a clicked
 * position indexes _InfoList directly. The lifecycle overrides forward to _DrawerToggle, which is
 * only assigned in OnCreate.
 */
using System;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    [Android.App.ActivityAttribute(Theme = "@style/Theme.AppCompat.Light", Label = "AppInfoActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AppInfoActivity : AppCompatActivity
    {
        private DrawerLayout _DrawerLayout;
        private ListView _DrawerListView;
        private ActionBarDrawerToggle _DrawerToggle;
        private string[] _InfoList;

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Runs after OnCreate has built the toggle, so the home indicator matches whether the
            // drawer is open or closed.
            _DrawerToggle.SyncState();
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            _DrawerToggle.OnConfigurationChanged(newConfig);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toggle gets the item first, so the home button opens or closes the drawer; any
            // other item falls through to the base handling.
            return _DrawerToggle.OnOptionsItemSelected(item) || base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ActivityAppInfo);

            Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);

            _DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.appinfoactivity_drawerlayout);
            _DrawerListView = FindViewById<ListView>(Resource.Id.appinfoactivity_drawerlistview);

            InitInfoList();

            _DrawerListView.Adapter = new ArrayAdapter(this, Resource.Layout.ItemDrawerList, ApplicationManagerAndroid.Instance.AppInfoViewManager.AppInfoItems);
            _DrawerListView.ItemClick += delegate (Object sender, AdapterView.ItemClickEventArgs e)
            {
                SelectItem(e.Position);
            };

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // Must exist before OnPostCreate, OnConfigurationChanged or OnOptionsItemSelected,
            // which all call it without a null check.
            _DrawerToggle = new ActionBarDrawerToggle(this, _DrawerLayout, Resource.String.AppInfoActivity_DrawerOpen, Resource.String.AppInfoActivity_DrawerClose);
            _DrawerLayout.SetDrawerListener(_DrawerToggle);
            SelectItem(0);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Forces a managed collection and then a Java-side collection once the activity is
            // torn down.
            System.GC.Collect();
            Java.Lang.JavaSystem.Gc();
        }

        private void InitInfoList()
        {
            _InfoList = ApplicationManagerAndroid.Instance.AppInfoViewManager.AppInfoItems;
        }

        /// <summary>
        /// Clears the whole back stack, then replaces the frame content with the fragment for the
        /// item at index. "Close" finishes the activity instead, and unrecognised text falls back
        /// to AppInfoFragment. Any exception, such as an index outside _InfoList, is caught and
        /// ignored, so the current screen stays as it was.
        /// </summary>
        private void SelectItem(int index)
        {
            var fragmentManager = FragmentManager;

            try
            {
                while (fragmentManager.PopBackStackImmediate());
                Android.App.Fragment fragment;
                var item = _InfoList[index];
                if (item.Equals("AppInfo"))
                    fragment = new AppInfoFragment();
                else if (item.Equals("Explorer"))
                    fragment = new AppInfoExplorerFragment();
                else if (item.Equals("Current look"))
                    fragment = new AppInfoCurrentLookFragment();
                else if (item.Equals("Settings"))
                    fragment = new AppInfoSettingsFragment();
                else if (item.Equals("Close"))
                {
                    Finish();
                    return;
                }
                else
                    fragment = new AppInfoFragment();

                // update selected item and title, then close the drawer
                fragmentManager.BeginTransaction().Replace(Resource.Id.appinfoactivity_framelayout, fragment).Commit();
                _DrawerListView.SetItemChecked(index, true);
                // The title is the item's own text, e.g. "Settings".
                Title = item;
                _DrawerLayout.CloseDrawer(_DrawerListView);
            }
            catch (Exception)
            {
            }
        }

    }
}
