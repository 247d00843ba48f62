// Stand-in for Android.Support.V4.App (Xamarin.Android.Support.v4): FragmentActivity with its support fragment
// manager, Fragment and DialogFragment. Only adding and removing fragments without a container (dialogs) and
// with one is supported; the dialog of a shown DialogFragment is recorded for the device like any dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.Support.V4.App
{
	public partial class FragmentActivity : Activity
	{
		FragmentManager support;
		public FragmentActivity() { }
		public FragmentManager SupportFragmentManager { get { return support ?? (support = new FragmentManager(this)); } }
	}

	public partial class Fragment : Java.Lang.Object
	{
		public FragmentActivity Activity { get; internal set; }
		public Context Context { get { return Activity; } }
		public Bundle Arguments { get; set; }
		public string Tag { get; internal set; }
		public global::Android.Views.View View { get; internal set; }
		public FragmentManager FragmentManager { get; internal set; }
		internal int ContainerId;

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }

		internal virtual void Install()
		{
			var container = ContainerId == 0 ? null : Activity.FindViewById(ContainerId) as ViewGroup;
			View = OnCreateView(Activity.LayoutInflater, container, null);
			if (View != null)
			{
				if (container != null && View.Parent == null) container.AddView(View);
				OnViewCreated(View, null);
			}
			// Start and resume run at once whatever state the activity is in. In the library a
			// fragment only advances as far as its activity's own lifecycle state.
			OnStart();
			OnResume();
		}

		internal virtual void Uninstall()
		{
			OnPause();
			OnStop();
			if (View != null)
			{
				OnDestroyView();
				if (View.Parent is ViewGroup p) p.RemoveView(View);
				View = null;
			}
			OnDestroy();
		}
	}

	public partial class DialogFragment : Fragment, IDialogInterfaceOnDismissListener
	{
		public Dialog Dialog { get; private set; }
		bool cancelable = true;
		bool dismissed;
		public bool Cancelable
		{
			get { return cancelable; }
			set { cancelable = value; Dialog?.SetCancelable(value); }
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return new Dialog(Activity); }

		public void Show(FragmentManager manager, string tag)
		{
			dismissed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		public virtual void Dismiss()
		{
			if (dismissed) return;
			dismissed = true;
			if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
			FragmentManager?.BeginTransaction().Remove(this).Commit();
		}

		internal override void Install()
		{
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(cancelable);
			View = OnCreateView(Activity.LayoutInflater, null, null);
			if (View != null)
			{
				Dialog.SetContentView(View);
				OnViewCreated(View, null);
			}
			Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
			OnStart();
			if (!dismissed) Dialog.Show();
			OnResume();
		}

		internal override void Uninstall()
		{
			dismissed = true;
			if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
			base.Uninstall();
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			if (dismissed) return;
			dismissed = true;
			FragmentManager?.BeginTransaction().Remove(this).Commit();
		}
	}

	public partial class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity activity;
		readonly List<Fragment> added = new List<Fragment>();

		internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

		public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }
		public Fragment FindFragmentByTag(string tag) { return added.LastOrDefault(f => f.Tag == tag); }
		public IList<Fragment> Fragments { get { return added.ToList(); } }

		internal void Run(List<KeyValuePair<bool, Fragment>> ops)
		{
			foreach (var op in ops)
			{
				var f = op.Value;
				if (op.Key)
				{
					// A fragment that is already added is skipped here, while the library throws
					// IllegalStateException for it.
					if (added.Contains(f)) continue;
					added.Add(f);
					f.Activity = activity;
					f.FragmentManager = this;
					f.OnAttach(activity);
					f.OnCreate(null);
					f.Install();
				}
				else if (added.Remove(f))
				{
					f.Uninstall();
					f.Activity = null;
				}
			}
		}
	}

	public partial class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<KeyValuePair<bool, Fragment>> ops = new List<KeyValuePair<bool, Fragment>>();

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add(Fragment fragment, string tag) { fragment.Tag = tag; ops.Add(new KeyValuePair<bool, Fragment>(true, fragment)); return this; }
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { fragment.ContainerId = containerViewId; return Add(fragment, tag); }
		public FragmentTransaction Remove(Fragment fragment) { ops.Add(new KeyValuePair<bool, Fragment>(false, fragment)); return this; }

		public int Commit()
		{
			var list = ops.ToList();
			DeviceState.Post(() => manager.Run(list));
			// Always 0 here, while the library returns the back stack entry's id, or a negative
			// number when the transaction was not added to the back stack.
			return 0;
		}
	}
}
