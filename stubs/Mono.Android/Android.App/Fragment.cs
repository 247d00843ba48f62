// Stand-in for Android's fragments (Mono.Android): Fragment, ListFragment, DialogFragment, FragmentManager and
// FragmentTransaction. A committed transaction runs on the UI thread: added fragments get OnCreate,
// OnCreateView (their view goes into the container view), OnViewCreated, OnActivityCreated and follow the
// activity to started/resumed; removed ones are paused, stopped and their view destroyed. Back-stack entries
// are undone by PopBackStack and by the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public partial class Fragment : Java.Lang.Object
	{
		internal enum State { None, Created, ActivityCreated, Started, Resumed }
		internal State state;
		internal int ContainerId;

		public Fragment() { }

		public Activity Activity { get; internal set; }
		public Context Context { get { return Activity; } }
		/// <summary>
		/// Falls back to the application's resources when the fragment is not attached, unlike
		/// Android, where this throws IllegalStateException.
		/// </summary>
		public Resources Resources { get { return (Activity ?? Application.Context).Resources; } }
		public Bundle Arguments { get; set; }
		public FragmentManager FragmentManager { get; internal set; }
		public string Tag { get; internal set; }
		public int Id { get { return ContainerId; } }
		public View View { get; internal set; }
		public string GetString(int resId) { return Resources.GetString(resId); }

		public virtual void OnAttach(Activity activity) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		public void StartActivity(Intent intent) { Activity.StartActivityFromFragment(this, intent, -1, null); }
		public void StartActivityForResult(Intent intent, int requestCode) { Activity.StartActivityFromFragment(this, intent, requestCode, null); }

		internal virtual void InstallView(LayoutInflater inflater, ViewGroup container)
		{
			View = OnCreateView(inflater, container, null);
			if (View != null)
			{
				if (container != null && View.Parent == null) container.AddView(View);
				OnViewCreated(View, null);
			}
		}

		internal virtual void RemoveView()
		{
			if (View == null) return;
			OnDestroyView();
			if (View?.Parent is ViewGroup p) p.RemoveView(View);
			View = null;
		}
	}

	public partial class ListFragment : Fragment
	{
		ListView list;
		IListAdapter adapter;

		/// <summary>
		/// Reading the list before the fragment's view exists gives null here, unlike Android,
		/// which throws IllegalStateException.
		/// </summary>
		public ListView ListView { get { EnsureList(); return list; } }

		public IListAdapter ListAdapter
		{
			get { return adapter; }
			set { adapter = value; if (list != null) list.Adapter = value; }
		}

		/// <summary>
		/// Builds only a FrameLayout holding the list, while Android's default ListFragment layout
		/// also holds a progress bar and an empty view.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var frame = new FrameLayout(Activity);
			var l = new ListView(Activity) { Id = Android.Resource.Id.List };
			l.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			frame.AddView(l);
			frame.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			return frame;
		}

		internal override void InstallView(LayoutInflater inflater, ViewGroup container)
		{
			base.InstallView(inflater, container);
			EnsureList();
		}

		void EnsureList()
		{
			if (list != null || View == null) return;
			list = View as ListView ?? View.FindViewById(Android.Resource.Id.List) as ListView;
			if (list == null) throw new InvalidOperationException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
			list.ItemClick += (s, e) => OnListItemClick(list, e.View, e.Position, e.Id);
			if (adapter != null) list.Adapter = adapter;
		}

		internal override void RemoveView()
		{
			base.RemoveView();
			list = null;
		}

		public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
		public void SetSelection(int position) { ListView.SetSelection(position); }
	}

	public partial class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
	{
		public DialogFragment() { }

		public Dialog Dialog { get; private set; }
		bool cancelable = true;
		public bool Cancelable
		{
			get { return cancelable; }
			set { cancelable = value; Dialog?.SetCancelable(value); }
		}
		public bool ShowsDialog { get; set; } = true;
		bool dismissed;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return new Dialog(Activity); }

		public void Show(FragmentManager manager, string tag)
		{
			dismissed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		public int Show(FragmentTransaction transaction, string tag)
		{
			dismissed = false;
			transaction.Add(this, tag);
			return transaction.Commit();
		}

		/// <summary>
		/// Always removes the fragment through a new transaction, while Android pops the back stack
		/// instead when the dialog was shown through a transaction added to it.
		/// </summary>
		public virtual void Dismiss()
		{
			if (dismissed) return;
			dismissed = true;
			if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
			FragmentManager?.BeginTransaction().Remove(this).Commit();
		}

		internal override void InstallView(LayoutInflater inflater, ViewGroup container)
		{
			if (!ShowsDialog) { base.InstallView(inflater, container); return; }
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(cancelable);
			Dialog.OwnerFragment = this;
			View = OnCreateView(inflater, null, null);
			if (View != null)
			{
				Dialog.SetContentView(View);
				OnViewCreated(View, null);
			}
		}

		internal void StartDialog() { if (ShowsDialog && Dialog != null && !dismissed) Dialog.Show(); }

		internal override void RemoveView()
		{
			if (Dialog != null && Dialog.IsShowing) { dismissed = true; Dialog.Dismiss(); }
			if (View != null) OnDestroyView();
			View = null;
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			if (dismissed) return;
			dismissed = true;
			FragmentManager?.BeginTransaction().Remove(this).Commit();
		}

		public virtual void OnCancel(IDialogInterface dialog) { }
	}

	public partial class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;
		internal readonly List<Fragment> Added = new List<Fragment>();
		readonly List<BackStackRecord> backStack = new List<BackStackRecord>();
		readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
		bool executing;

		internal FragmentManager(Activity activity) { this.activity = activity; }

		public partial interface IBackStackEntry
		{
			string Name { get; }
			int Id { get; }
		}

		internal sealed class BackStackRecord : Java.Lang.Object, IBackStackEntry
		{
			public string Name { get; set; }
			public int Id { get; set; }
			public List<FragmentTransaction.Op> Ops;
		}

		public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }
		public int BackStackEntryCount { get { return backStack.Count; } }
		public IBackStackEntry GetBackStackEntryAt(int index) { return backStack[index]; }
		public IList<Fragment> Fragments { get { return Added.ToList(); } }

		/// <summary>
		/// Searches only the added fragments, while Android also finds fragments that are still
		/// active but held only by the back stack.
		/// </summary>
		public Fragment FindFragmentByTag(string tag) { return Added.LastOrDefault(f => f.Tag == tag); }

		internal int Enqueue(FragmentTransaction t)
		{
			pending.Add(t);
			DeviceState.Post(() => ExecutePendingTransactions());
			return backStack.Count;
		}

		public bool ExecutePendingTransactions()
		{
			// A nested call just returns false here, unlike Android, which throws
			// IllegalStateException on recursive entry.
			if (executing) return false;
			executing = true;
			var did = false;
			try
			{
				while (pending.Count > 0)
				{
					var t = pending[0];
					pending.RemoveAt(0);
					Run(t);
					did = true;
				}
			}
			finally { executing = false; }
			return did;
		}

		void Run(FragmentTransaction t)
		{
			var done = new List<FragmentTransaction.Op>();
			foreach (var op in t.Ops)
			{
				switch (op.Cmd)
				{
					case FragmentTransaction.Cmd.Add:
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
					case FragmentTransaction.Cmd.Remove:
						RemoveFragment(op.Fragment);
						break;
					case FragmentTransaction.Cmd.Replace:
						op.Removed = Added.Where(f => f.ContainerId == op.ContainerId && op.ContainerId != 0).ToList();
						foreach (var f in op.Removed) RemoveFragment(f);
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
				}
				done.Add(op);
			}
			if (t.AddToBackStackName != null || t.AddedToBackStack)
				backStack.Add(new BackStackRecord { Name = t.AddToBackStackName, Id = backStack.Count, Ops = done });
		}

		void AddFragment(Fragment f, int containerId, string tag)
		{
			// Adding a fragment that is already added is silently ignored here, unlike Android,
			// which throws IllegalStateException.
			if (Added.Contains(f)) return;
			f.ContainerId = containerId;
			if (tag != null) f.Tag = tag;
			f.Activity = activity;
			f.FragmentManager = this;
			Added.Add(f);
			f.OnAttach(activity);
			// Saved instance state is always null here because the stub keeps none, while Android
			// passes the saved bundle when a fragment is recreated.
			f.OnCreate(null);
			f.state = Fragment.State.Created;
			BringUp(f);
		}

		ViewGroup Container(Fragment f)
		{
			if (f.ContainerId == 0) return null;
			var c = activity.FindViewById(f.ContainerId) as ViewGroup;
			if (c == null)
				throw new ArgumentException("No view found for id 0x" + f.ContainerId.ToString("x") + " (" + ResourceTable.GetName(f.ContainerId) + ") for fragment " + f.GetType().Name);
			return c;
		}

		/// <summary>Moves a fragment up to the activity's state.</summary>
		void BringUp(Fragment f)
		{
			if (!activity.Created) return;
			if (f.state < Fragment.State.ActivityCreated)
			{
				f.InstallView(activity.LayoutInflater, Container(f));
				f.OnActivityCreated(null);
				f.state = Fragment.State.ActivityCreated;
			}
			if (activity.Started && f.state < Fragment.State.Started)
			{
				f.OnStart();
				f.state = Fragment.State.Started;
				(f as DialogFragment)?.StartDialog();
			}
			if (activity.Resumed && f.state < Fragment.State.Resumed)
			{
				f.OnResume();
				f.state = Fragment.State.Resumed;
			}
		}

		void RemoveFragment(Fragment f)
		{
			if (!Added.Remove(f)) return;
			if (f.state >= Fragment.State.Resumed) f.OnPause();
			if (f.state >= Fragment.State.Started) f.OnStop();
			if (f.state >= Fragment.State.ActivityCreated) f.RemoveView();
			f.OnDestroy();
			f.OnDetach();
			f.state = Fragment.State.None;
			f.Activity = null;
		}

		public void PopBackStack()
		{
			DeviceState.Post(() => PopBackStackImmediate());
		}

		public bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			if (backStack.Count == 0) return false;
			var rec = backStack[backStack.Count - 1];
			backStack.RemoveAt(backStack.Count - 1);
			for (int i = rec.Ops.Count - 1; i >= 0; i--)
			{
				var op = rec.Ops[i];
				switch (op.Cmd)
				{
					case FragmentTransaction.Cmd.Add:
						RemoveFragment(op.Fragment);
						break;
					case FragmentTransaction.Cmd.Remove:
						AddFragment(op.Fragment, op.Fragment.ContainerId, op.Tag);
						break;
					case FragmentTransaction.Cmd.Replace:
						RemoveFragment(op.Fragment);
						foreach (var f in op.Removed) AddFragment(f, op.ContainerId, f.Tag);
						break;
				}
			}
			return true;
		}

		internal void DispatchActivityCreated() { ExecutePendingTransactions(); foreach (var f in Added.ToList()) BringUp(f); }
		internal void DispatchStart() { ExecutePendingTransactions(); foreach (var f in Added.ToList()) BringUp(f); }
		internal void DispatchResume() { foreach (var f in Added.ToList()) BringUp(f); }
		internal void DispatchPause()
		{
			foreach (var f in Added.ToList()) if (f.state == Fragment.State.Resumed) { f.OnPause(); f.state = Fragment.State.Started; }
		}
		internal void DispatchStop()
		{
			// Stopping leaves a DialogFragment's dialog showing, while Android's DialogFragment
			// hides its dialog in onStop.
			foreach (var f in Added.ToList()) if (f.state == Fragment.State.Started) { f.OnStop(); f.state = Fragment.State.ActivityCreated; }
		}
		internal void DispatchDestroy()
		{
			foreach (var f in Added.ToList()) RemoveFragment(f);
		}
	}

	public partial class FragmentTransaction : Java.Lang.Object
	{
		internal enum Cmd { Add, Remove, Replace }
		internal sealed class Op
		{
			public Cmd Cmd;
			public Fragment Fragment;
			public int ContainerId;
			public string Tag;
			public List<Fragment> Removed = new List<Fragment>();
		}

		readonly FragmentManager manager;
		internal readonly List<Op> Ops = new List<Op>();
		internal string AddToBackStackName;
		internal bool AddedToBackStack;
		bool committed;

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add(Fragment fragment, string tag) { Ops.Add(new Op { Cmd = Cmd.Add, Fragment = fragment, Tag = tag }); return this; }
		public FragmentTransaction Add(int containerViewId, Fragment fragment) { return Add(containerViewId, fragment, null); }
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { Ops.Add(new Op { Cmd = Cmd.Add, Fragment = fragment, ContainerId = containerViewId, Tag = tag }); return this; }
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) { return Replace(containerViewId, fragment, null); }
		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { Ops.Add(new Op { Cmd = Cmd.Replace, Fragment = fragment, ContainerId = containerViewId, Tag = tag }); return this; }
		public FragmentTransaction Remove(Fragment fragment) { Ops.Add(new Op { Cmd = Cmd.Remove, Fragment = fragment, Tag = fragment.Tag }); return this; }
		public FragmentTransaction AddToBackStack(string name) { AddToBackStackName = name; AddedToBackStack = true; return this; }

		public int Commit()
		{
			if (committed) throw new InvalidOperationException("commit already called");
			committed = true;
			// Returns the back stack size even when the transaction is not added to the back
			// stack, while Android returns a negative number in that case and otherwise that
			// entry's id.
			return manager.Enqueue(this);
		}

		public int CommitAllowingStateLoss() { return Commit(); }
	}
}
