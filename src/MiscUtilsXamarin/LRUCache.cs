/*
 * Caches values by key up to a total size and evicts the least recently used entries first. Every
 * public path goes through Put or Get under a lock on the instance. A linked list keeps recency
 * with the newest entry first, and a dictionary maps each key to its list node. Evicted or cleared
 * values are disposed when they implement IDisposable.
 */
using System;
using System.Collections.Generic;

namespace SelreBex.MiscUtilsXamarin
{
	public class LRUCache<TKey,TValue>
	{
		private int _Capacity;
		private int _Consumed;
		private LinkedList<ListValueEntry<TKey,TValue>> _List;
		private Dictionary<TKey,LinkedListNode<ListValueEntry<TKey,TValue>>> _Lookup;
		private LinkedListNode<ListValueEntry<TKey,TValue>> _OpenNode;

		public LRUCache(int capacity)
		{
			_Capacity = capacity;
			_List = new LinkedList<ListValueEntry<TKey,TValue>> ();
			_Lookup = new Dictionary<TKey, LinkedListNode<ListValueEntry<TKey,TValue>>> ();
			_OpenNode = new LinkedListNode<ListValueEntry<TKey, TValue>> (new ListValueEntry<TKey, TValue> (default(TKey), default(TValue), 0));
		}

		public bool TryAdd(TKey key,TValue value,int size) 
		{
			Add (key, value, size);
			return true;
		}

		public void Add(TKey key,TValue value,int size) 
		{
			Put (key, value, size);
		}

		public void Put(TKey key,TValue value,int size) 
		{
			lock (this) {
				// A key that is already present is not replaced; the Get call only moves it to the
				// front. The lock is reentrant, so calling Get inside it is allowed.
				if (Get (key) == null) {
					_OpenNode.Value._ItemKey = key;
					_OpenNode.Value._ItemValue = value;
					_OpenNode.Value._Size = size;
					_List.AddFirst (_OpenNode);
					_Lookup.Add (key, _OpenNode);
					_Consumed += size;
					// Evicts from the tail until the total is within capacity. For example, with
					// capacity 100 holding items of 40 and 40, adding 30 gives 110 and drops the
					// older 40, leaving 70. An item larger than the capacity evicts itself as
					// well.
					while (true) {
						if (_Consumed > _Capacity) {
							_OpenNode = _List.Last;
							_Consumed -= _OpenNode.Value._Size;
							_List.RemoveLast ();
							_Lookup.Remove (_OpenNode.Value._ItemKey);
							ClearValue (_OpenNode.Value._ItemValue);
						} else {
							_OpenNode = new LinkedListNode<ListValueEntry<TKey, TValue>> (new ListValueEntry<TKey, TValue> (default(TKey), default(TValue), 0));
							break;
						}
					}
				}
			}
		}

		public void Clear() 
		{
			lock (this) {
				_Lookup.Clear ();
				while (_List.Count > 0) {
					_OpenNode = _List.Last;
					_List.RemoveLast ();
					ClearValue (_OpenNode.Value._ItemValue);
				}
				_Consumed = 0;
			}
		}

		/// <summary>
		/// Disposes and clears the value on _OpenNode, so callers point _OpenNode at the removed
		/// node before calling this.
		/// </summary>
		void ClearValue(TValue value) 
		{
			var disposable = _OpenNode.Value._ItemValue as IDisposable;
			if (disposable != null) {
				disposable.Dispose ();
			}
			_OpenNode.Value._ItemValue = default(TValue);
		}

		public bool TryGetValue(TKey key, out TValue value) 
		{
			value = Get (key);
			return value != null;
		}

		public TValue Get(TKey key) 
		{
			LinkedListNode<ListValueEntry<TKey,TValue>> entry = null; 
			lock (this) {
				if (!_Lookup.TryGetValue (key, out entry)) {
					return default(TValue);
				}
				_List.Remove (entry);
				_List.AddFirst (entry);
				return entry.Value._ItemValue;
			}
		}

		private class ListValueEntry<K,V> where K: TKey where V: TValue
		{
			internal V _ItemValue; 
			internal K _ItemKey; 
			internal int _Size;
			internal ListValueEntry(K key,V value,int size)
			{
				_ItemKey = key;
				_ItemValue = value;
				_Size = size;
			}
		}
	}
}
