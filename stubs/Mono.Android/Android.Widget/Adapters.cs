// Stand-in for Android's adapters (Mono.Android): IListAdapter, BaseAdapter, BaseAdapter<T>, ArrayAdapter,
// ArrayAdapter<T>, ISectionIndexer and Android.Database.DataSetObserver; adapter views observe their adapter and
// rebuild their rows on NotifyDataSetChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Views;

namespace Android.Database
{
	public abstract partial class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged() { }
	}
}

namespace Android.Widget
{
	public partial interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public partial interface IListAdapter : IAdapter
	{
		bool IsEnabled(int position);
	}

	public partial interface ISectionIndexer
	{
		int GetPositionForSection(int sectionIndex);
		int GetSectionForPosition(int position);
		Java.Lang.Object[] GetSections();
	}

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual bool IsEnabled(int position) { return true; }
		public virtual bool IsEmpty { get { return Count == 0; } }

		/// <summary>
		/// A second registration of the same observer is ignored here. Android's DataSetObservable
		/// throws IllegalStateException for a duplicate observer and IllegalArgumentException for a
		/// null one.
		/// </summary>
		public void RegisterDataSetObserver(DataSetObserver observer) { if (!observers.Contains(observer)) observers.Add(observer); }
		/// <summary>
		/// Removing an observer that was never registered does nothing here, while Android throws
		/// IllegalStateException.
		/// </summary>
		public void UnregisterDataSetObserver(DataSetObserver observer) { observers.Remove(observer); }
		public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToList()) o.OnChanged(); }
	}

	public abstract partial class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position)
		{
			object item = this[position];
			return item as Java.Lang.Object ?? (item is string s ? (Java.Lang.Object)s : null);
		}
	}

	public partial class ArrayAdapter : BaseAdapter
	{
		readonly IList items;
		readonly int resource;

		public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new ArrayList()) { }
		public ArrayAdapter(Context context, int resource, IList objects)
		{
			Context = context;
			this.resource = resource;
			items = objects;
		}

		public Context Context { get; private set; }
		public override int Count { get { return items.Count; } }
		public override Java.Lang.Object GetItem(int position)
		{
			var item = items[position];
			return item as Java.Lang.Object ?? (item == null ? null : (Java.Lang.Object)item.ToString());
		}
		public override long GetItemId(int position) { return position; }
		public virtual void Add(Java.Lang.Object item) { items.Add(item); NotifyDataSetChanged(); }
		public virtual void Clear() { items.Clear(); NotifyDataSetChanged(); }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return ArrayAdapterRow.Make(Context, resource, items[position], convertView, parent);
		}
	}

	public partial class ArrayAdapter<T> : BaseAdapter<T>
	{
		readonly IList<T> items;
		readonly int resource;

		public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>()) { }
		public ArrayAdapter(Context context, int resource, IList<T> objects)
		{
			Context = context;
			this.resource = resource;
			items = objects;
		}
		/// <summary>
		/// The array is copied into a List, so Add and Clear work here. Android's ArrayAdapter
		/// wraps the array with Arrays.asList, where Add and Clear throw
		/// UnsupportedOperationException.
		/// </summary>
		public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, new List<T>(objects)) { }

		public Context Context { get; private set; }
		public override int Count { get { return items.Count; } }
		public override T this[int position] { get { return items[position]; } }
		public override long GetItemId(int position) { return position; }
		public virtual void Add(T item) { items.Add(item); NotifyDataSetChanged(); }
		public virtual void Clear() { items.Clear(); NotifyDataSetChanged(); }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return ArrayAdapterRow.Make(Context, resource, items[position], convertView, parent);
		}
	}

	static class ArrayAdapterRow
	{
		/// <summary>The default row: the item's text in the row layout's TextView.</summary>
		public static View Make(Context context, int resource, object item, View convertView, ViewGroup parent)
		{
			// A resource of zero gives a bare TextView here, while Android fails to inflate
			// resource zero.
			var view = convertView ?? (resource == 0 ? new TextView(context) : LayoutInflater.From(context).Inflate(resource, parent, false));
			// A row with no TextView is returned with its text untouched, where Android's
			// ArrayAdapter throws IllegalStateException. A null item sets empty text here, where
			// Android fails on item.toString().
			var text = view as TextView ?? view.SelfAndDescendants().OfType<TextView>().FirstOrDefault();
			if (text != null) text.Text = item?.ToString();
			return view;
		}
	}
}
