/*
 * Keeps an ordered list of tag entries and raises CollectionChanged for each change made through
 * it. Every mutating member forwards to the inner Collection and then reports Add, Remove or Reset
 * with the affected item and index; Contains, IndexOf, CopyTo and enumeration pass straight
 * through. Clone builds a separate list of copied entries.
 */
using Pelnemex.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Pelnemex.Setup
{
	[Serializable]
    public class TagInfoList : ITagInfoList
    {
        private readonly Collection<ITagInfo> collection;

        public TagInfoList()
        {
            collection = new Collection<ITagInfo>();
        }
        #region Implementation of ICollection<ITagInfo>

        public void Add(ITagInfo item)
        {
			collection.Add(item);
			OnCollectionChanged(NotifyCollectionChangedAction.Add, item, collection.IndexOf(item));
        }

        public void Clear()
        {
            collection.Clear();
			OnCollectionChanged(NotifyCollectionChangedAction.Reset);
		}

        public bool Contains(ITagInfo item)
        {
            return collection.Contains(item);
        }

        public void CopyTo(ITagInfo[] array, int arrayIndex)
        {
            collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The index is taken before removing, since afterwards the item is no longer at it;
        /// nothing is raised when the item was absent.
        /// </summary>
        public bool Remove(ITagInfo item)
        {
			var index = collection.IndexOf(item);
			var result = collection.Remove(item);
			if (result)
				OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
			return result;
        }

        public int Count => collection.Count;

		public bool IsReadOnly => false;

		#endregion

		#region Implementation of IList<ITagInfo>

		public int IndexOf(ITagInfo item)
        {
            return collection.IndexOf(item);
        }

        public void Insert(int index, ITagInfo item)
        {
			collection.Insert(index, item);
			OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
		}

		public void RemoveAt(int index)
		{
			// Reading the item first also means an out-of-range index throws before any change or
			// event.
			var item = collection[index];
			collection.RemoveAt(index);
			OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
		}

		public ITagInfo this[int index]
        {
			get => collection[index];
			// Replacing an existing slot raises Reset rather than a per-item event. An index at or
			// past Count goes to Insert, which only accepts an index equal to Count.
			set
			{
				if (index < collection.Count)
				{
					collection[index] = value;
					OnCollectionChanged(NotifyCollectionChangedAction.Reset);
				}
				else
					Insert(index, value);
			}
        }
        #endregion

        #region Implementation of IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        #endregion

        #region Implementation of IEnumerable<ITagInfo>
        /// <summary>
        /// Enumerates the live collection, so changing the list mid-enumeration makes the inner
        /// enumerator throw.
        /// </summary>
        public IEnumerator<ITagInfo> GetEnumerator()
		{
			foreach (var tagInfo in collection)
				yield return tagInfo;
		}
		#endregion

		#region Implementation of INotifyCollectionChanged

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private void OnCollectionChanged(NotifyCollectionChangedAction action)
		{
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action));
		}
		private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
		{
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, index));
		}
		#endregion

		#region Implementation of ICloneable
		/// <summary>
		/// Deep copy: every entry must be a TagInfo or the cast throws. The copy starts with no
		/// CollectionChanged subscribers.
		/// </summary>
		public object Clone()
		{
			var clone = new TagInfoList();
			foreach (TagInfo tagInfo in this)
				clone.Add((TagInfo) tagInfo.Clone());
			return clone;
		}
		#endregion
	}
}
