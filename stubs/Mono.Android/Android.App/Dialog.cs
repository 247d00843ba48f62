// Stand-in for Android's dialogs (Mono.Android): Dialog, AlertDialog with its Builder, DatePickerDialog and the
// Android.Content dialog interfaces. A shown dialog is recorded so the device prints it and the user answers it
// (a button by its text, a list row by its index, a date).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
	public partial interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public partial interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
	public partial interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
	public partial interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }

	public partial class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
}

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		Window window;

		public Dialog(Context context) { Context = context; }
		/// <summary>
		/// The theme is ignored here; Android applies it to the dialog's window.
		/// </summary>
		public Dialog(Context context, int themeResId) : this(context) { }

		public Context Context { get; }
		public Window Window { get { return window ?? (window = new Window(Context)); } }
		public string Title { get; private set; }
		public bool IsShowing { get; private set; }
		public bool IsCancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;
		internal DialogFragment OwnerFragment;

		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;
		public event EventHandler ShowEvent;

		public virtual void SetTitle(string title) { Title = title; }
		public virtual void SetTitle(int titleId) { Title = Context.Resources.GetString(titleId); }
		public void SetCancelable(bool flag) { IsCancelable = flag; }
		public void SetCanceledOnTouchOutside(bool cancel) { CanceledOnTouchOutside = cancel; }
		public void SetContentView(View view) { Window.SetContentView(view); }
		public void SetContentView(int layoutResID) { Window.SetContentView(layoutResID); }
		public View FindViewById(int id) { return Window.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return (T)Window.FindViewById(id); }

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
		bool created;

		public virtual void Show()
		{
			if (IsShowing) return;
			if (!created) { created = true; OnCreate(null); }
			IsShowing = true;
			lock (DeviceState.Lock) DeviceState.Dialogs.Add(this);
			Window.ScheduleLayout();
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			lock (DeviceState.Lock) DeviceState.Dialogs.Remove(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
			OwnerFragment?.OnDismiss(this);
		}

		public virtual void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			OwnerFragment?.OnCancel(this);
			Dismiss();
		}

		/// <summary>
		/// Hide dismisses here, so the dismiss listeners run and the dialog leaves the shown list;
		/// Android only hides the window, and the dialog stays open to be shown again.
		/// </summary>
		public void Hide() { Dismiss(); }

		/// <summary>What the device prints for the dialog (besides its views).</summary>
		public virtual IEnumerable<string> ScreenLines()
		{
			if (Title != null) yield return "title: " + Title;
		}

		/// <summary>Device helper: answers the dialog with a button text/keyword, a row index or a date; false if it does not fit.</summary>
		public virtual bool Answer(string answer)
		{
			if (string.Equals(answer, "cancel", StringComparison.OrdinalIgnoreCase) && IsCancelable) { Cancel(); return true; }
			return false;
		}
	}

	public partial class AlertDialog : Dialog
	{
		internal string message;
		internal readonly Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
		internal IListAdapter adapter;
		internal EventHandler<DialogClickEventArgs> itemClick;
		ListView list;

		protected AlertDialog(Context context) : base(context) { }

		public void SetMessage(string message) { this.message = message; }
		public ListView ListView { get { return list; } }

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			if (adapter != null && Window.ContentParent.ChildCount == 0)
			{
				list = new ListView(Context) { Adapter = adapter };
				list.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				list.ItemClick += (s, e) => { itemClick?.Invoke(this, new DialogClickEventArgs(e.Position)); Dismiss(); };
				SetContentView(list);
			}
		}

		public override IEnumerable<string> ScreenLines()
		{
			foreach (var l in base.ScreenLines()) yield return l;
			if (message != null) yield return "message: " + message;
			foreach (var t in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
				if (buttons.TryGetValue(t, out var b)) yield return "button " + t.ToString().ToLowerInvariant() + ": " + b.Key;
		}

		public override bool Answer(string answer)
		{
			foreach (var kv in buttons)
			{
				if (string.Equals(kv.Value.Key, answer, StringComparison.OrdinalIgnoreCase) || string.Equals(kv.Key.ToString(), answer, StringComparison.OrdinalIgnoreCase))
				{
					kv.Value.Value?.Invoke(this, new DialogClickEventArgs((int)kv.Key));
					Dismiss();
					return true;
				}
			}
			if (list != null && int.TryParse(answer, out var row) && row >= 0 && row < list.Count)
			{
				list.PerformItemClick(list.GetRowView(row), row, row);
				return true;
			}
			return base.Answer(answer);
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title, message;
			bool cancelable = true;
			IListAdapter adapter;
			EventHandler<DialogClickEventArgs> itemClick;
			readonly Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context) { this.context = context; }
			/// <summary>
			/// The theme is ignored here, as in the Dialog constructor; Android builds the dialog
			/// with it.
			/// </summary>
			public Builder(Context context, int themeResId) : this(context) { }
			public Context Context { get { return context; } }

			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetTitle(int titleId) { title = context.Resources.GetString(titleId); return this; }
			public Builder SetMessage(string message) { this.message = message; return this; }
			public Builder SetMessage(int messageId) { message = context.Resources.GetString(messageId); return this; }
			public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
			Builder Button(DialogButtonType t, string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons[t] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
				return this;
			}
			static EventHandler<DialogClickEventArgs> Wrap(IDialogInterfaceOnClickListener l)
			{
				return l == null ? null : (EventHandler<DialogClickEventArgs>)((s, e) => l.OnClick((IDialogInterface)s, e.Which));
			}
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(DialogButtonType.Positive, text, handler); }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(DialogButtonType.Negative, text, handler); }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(DialogButtonType.Neutral, text, handler); }
			public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) { return Button(DialogButtonType.Positive, text, Wrap(listener)); }
			public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) { return Button(DialogButtonType.Negative, text, Wrap(listener)); }
			public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) { return Button(DialogButtonType.Neutral, text, Wrap(listener)); }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetPositiveButton(context.Resources.GetString(textId), handler); }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNegativeButton(context.Resources.GetString(textId), handler); }
			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { this.adapter = adapter; itemClick = handler; return this; }

			public AlertDialog Create()
			{
				var d = new AlertDialog(context);
				d.SetTitle(title);
				d.message = message;
				d.SetCancelable(cancelable);
				foreach (var kv in buttons) d.buttons[kv.Key] = kv.Value;
				d.adapter = adapter;
				d.itemClick = itemClick;
				return d;
			}

			public AlertDialog Show()
			{
				var d = Create();
				d.Show();
				return d;
			}
		}
	}

	public partial class DatePickerDialog : AlertDialog
	{
		readonly EventHandler<DateSetEventArgs> callBack;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			this.callBack = callBack;
			Year = year; Month = monthOfYear; DayOfMonth = dayOfMonth;
		}

		/// <summary>The date shown: Month is zero-based, as Android's.</summary>
		public int Year { get; private set; }
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }

		public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }

		public partial class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
			public DateTime Date { get { return new DateTime(Year, MonthOfYear + 1, DayOfMonth); } }
		}

		public override IEnumerable<string> ScreenLines()
		{
			foreach (var l in base.ScreenLines()) yield return l;
			yield return "date: " + new DateTime(Year, Month + 1, DayOfMonth).ToString("yyyy-MM-dd") + " (answer with a date yyyy-MM-dd, \"ok\" or \"cancel\")";
		}

		/// <summary>Device: "yyyy-MM-dd" sets and confirms that date; "ok" confirms the shown one.</summary>
		public override bool Answer(string answer)
		{
			if (DateTime.TryParseExact(answer, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d))
			{
				UpdateDate(d.Year, d.Month - 1, d.Day);
				answer = "ok";
			}
			if (string.Equals(answer, "ok", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "positive", StringComparison.OrdinalIgnoreCase))
			{
				callBack?.Invoke(this, new DateSetEventArgs(Year, Month, DayOfMonth));
				Dismiss();
				return true;
			}
			return base.Answer(answer);
		}
	}
}
