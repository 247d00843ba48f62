// Stand-in for Android.Support.V7.App (Xamarin.Android.Support.v7.AppCompat): AppCompatActivity with its action
// bar, and ActionBarDrawerToggle, which opens and closes the drawer from the action bar's home button.
using Android.App;
using Android.Content.Res;
using Android.Support.V4.Widget;
using Android.Views;

namespace Android.Support.V7.App
{
	public partial class AppCompatActivity : Android.Support.V4.App.FragmentActivity
	{
		ActionBar actionBar;
		public ActionBar SupportActionBar { get { return actionBar ?? (actionBar = new ActionBar()); } }
	}

	public partial class ActionBar : Java.Lang.Object
	{
		public bool DisplayHomeAsUpEnabled { get; private set; }
		public bool HomeButtonEnabled { get; private set; }
		public string Title { get; set; }
		public bool IsShowing { get; private set; } = true;
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { DisplayHomeAsUpEnabled = showHomeAsUp; }
		public void SetHomeButtonEnabled(bool enabled) { HomeButtonEnabled = enabled; }
		public void Show() { IsShowing = true; }
		public void Hide() { IsShowing = false; }
	}

	public partial class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		readonly Activity activity;
		readonly DrawerLayout drawer;

		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			this.activity = activity;
			drawer = drawerLayout;
		}

		public bool DrawerIndicatorEnabled { get; set; } = true;
		/// <summary>
		/// Both do nothing here, while the library updates the home indicator to match the drawer.
		/// </summary>
		public void SyncState() { }
		public void OnConfigurationChanged(Configuration newConfig) { }

		/// <summary>The home button toggles the start drawer.</summary>
		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == null || item.ItemId != global::Android.Resource.Id.Home || !DrawerIndicatorEnabled) return false;
			if (drawer.IsDrawerOpen(Android.Support.V4.View.GravityCompat.Start)) drawer.CloseDrawer(Android.Support.V4.View.GravityCompat.Start);
			else drawer.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
			return true;
		}

		public virtual void OnDrawerClosed(global::Android.Views.View drawerView) { }
		public virtual void OnDrawerOpened(global::Android.Views.View drawerView) { }
		public virtual void OnDrawerSlide(global::Android.Views.View drawerView, float slideOffset) { }
		public virtual void OnDrawerStateChanged(int newState) { }
	}
}
