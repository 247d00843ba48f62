/*
 * Stores values by string path and notifies subscribers of changes on the UI thread. Two maps are
 * kept in step under one lock: one maps a path to its value and subscriber list, and the other
 * maps a subscriber to the paths it follows. The second map lets UnSubscribe(s) drop every
 * subscription of one subscriber. Set stores the value and, unless called through SetNoUpdate,
 * posts one onValueChanged call per subscriber.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;

namespace SelreBex.MiscUtilsXamarin
{
	public class PropertyTree
	{
		private Object syncObj = new Object();

		private class Pair<T1,T2> {
			public Pair(T1 first,T2 second) {
				First = first;
				Second = second;
			}

			public T1 First { get; set; }
			public T2 Second { get; set; }
		}

		private Dictionary<ISubscriber,LinkedList<String>> _SubscriptionTree = new Dictionary<ISubscriber, LinkedList<String>>();
		private Dictionary<String,Pair<Object,LinkedList<ISubscriber>>> _Tree = new Dictionary<string, Pair<Object, LinkedList<ISubscriber>>> ();

		public PropertyTree()
		{
		}

		public Object get(String path) 
		{
			lock (syncObj) {
				Pair<Object, LinkedList<ISubscriber>> entry;
				if (_Tree.TryGetValue (path, out entry))
					return entry.First;
			}
			// Null also comes back for a path created only by Subscribe, which has no value yet.
			return null;
		}

		private Pair<Object,LinkedList<ISubscriber>> getOrCreatePath(String path) 
		{
			lock (syncObj) {
				Pair<Object,LinkedList<ISubscriber>> entry;
				if (!_Tree.TryGetValue (path, out entry)) {
					entry = new Pair<object, LinkedList<ISubscriber>> (null, new LinkedList<ISubscriber> ());
					_Tree.Add (path, entry);
				}
				return entry;
			}
		}

		private LinkedList<String> GetOrCreateSubscribedPath(ISubscriber s) 
		{
			lock (syncObj) {
				LinkedList<String> entry;
				if (!_SubscriptionTree.TryGetValue (s, out entry)) {
					entry = new LinkedList<string> ();
					_SubscriptionTree.Add (s, entry);
				}
				return entry;
			}
		}

		public void Set(String path,Object value) {
			Set (path, value, true);
		}

		public void SetNoUpdate(String path,Object value) {
			Set (path, value, false);
		}

		public void Subscribe(String path,ISubscriber s) 
		{
			lock (syncObj) {
				Pair<Object,LinkedList<ISubscriber>> pathObserverEntry = getOrCreatePath (path);
				// The forward list holds each subscriber once per path, but the reverse list gets
				// the path again on every Subscribe call. UnSubscribe(path, s) removes one such
				// copy.
				if (!pathObserverEntry.Second.Contains (s)) {
					pathObserverEntry.Second.AddLast (s);
				}

				var subscribedTreeEntry = GetOrCreateSubscribedPath (s);
				subscribedTreeEntry.AddLast (path);
			}
		}

		public void UnSubscribe(String path,ISubscriber s) 
		{
			lock (syncObj) {
				Pair<Object,LinkedList<ISubscriber>> pair;
				if (_Tree.TryGetValue (path, out pair)) 
				{
					pair.Second.Remove (s);
				}

				// An unknown subscriber gets an empty reverse entry created here.
				var subscribedTreeEntry = GetOrCreateSubscribedPath (s);
				subscribedTreeEntry.Remove (path);
			}
		}

		public void UnSubscribe(ISubscriber s) 
		{
			lock (syncObj) {
				var subscribedTreeEntry = GetOrCreateSubscribedPath (s);
				// Each pass removes the first path from the list, so the loop ends once every copy
				// is gone.
				while (subscribedTreeEntry.Count > 0) 
				{
					UnSubscribe (subscribedTreeEntry.First.Value, s);
				}
				// The emptied reverse entry goes too, so the subscriber is not kept alive.
				_SubscriptionTree.Remove (s);
			}
		}

		void Set(String path,Object value,Boolean update)
		{
			lock (syncObj) {
				var pair = getOrCreatePath (path);
				pair.First = value;
				var observers = new LinkedList<ISubscriber> (pair.Second);

				if (update) {
					foreach (var s in observers) {
						// Each posted callback captures this call's path and value, so it reports
						// what was set now even if a later Set runs before the UI thread does.
						MiscUtils.RunOnUIThread (() => {
							s.onValueChanged (path, value);
						});
					}
				}
			}

		}
	}
}
