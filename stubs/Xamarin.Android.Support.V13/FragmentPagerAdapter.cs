// Stand-in for Android.Support.V13.App.FragmentPagerAdapter (Xamarin.Android.Support.v13): each page is a framework
// fragment from GetItem, added into the pager's container through the activity's fragment manager.
using Android.Views;
using Android.Support.V4.View;

namespace Android.Support.V13.App
{
	public abstract partial class FragmentPagerAdapter : PagerAdapter
	{
		readonly global::Android.App.FragmentManager manager;
		global::Android.App.FragmentTransaction transaction;
		global::Android.App.Fragment primary;

		protected FragmentPagerAdapter(global::Android.App.FragmentManager fm) { manager = fm; }

		public abstract global::Android.App.Fragment GetItem(int position);
		public virtual long GetItemId(int position) { return position; }

		static string Name(int viewId, long id) { return "android:switcher:" + viewId + ":" + id; }

		public override void StartUpdate(ViewGroup container) { }

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			if (transaction == null) transaction = manager.BeginTransaction();
			var id = GetItemId(position);
			var fragment = manager.FindFragmentByTag(Name(container.Id, id));
			if (fragment == null)
			{
				fragment = GetItem(position);
				transaction.Add(container.Id, fragment, Name(container.Id, id));
			}
			return fragment;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			if (transaction == null) transaction = manager.BeginTransaction();
			// Removing the fragment outright means a returning page gets a new one from GetItem.
			// The library detaches it and later reattaches the same instance.
			transaction.Remove((global::Android.App.Fragment)@object);
		}

		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			// Only recorded here, while the library also sets the fragments' menu visibility and
			// user-visible hint.
			primary = @object as global::Android.App.Fragment;
		}

		public override void FinishUpdate(ViewGroup container)
		{
			if (transaction == null) return;
			transaction.CommitAllowingStateLoss();
			transaction = null;
			manager.ExecutePendingTransactions();
		}

		public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object)
		{
			return ((global::Android.App.Fragment)@object).View == view;
		}
	}
}
