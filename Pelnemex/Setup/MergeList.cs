/*
 * A list of merge entries that raises CollectionChanged after each change made through its own
 * methods. Add, Insert, Remove and RemoveAt report the item and its index, while Clear and
 * replacing an existing slot through the indexer report a Reset. All storage sits in one private
 * Collection, and Clone builds a new list from clones of each entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    [Serializable]
	public class MergeList : IMergeList
	{
		readonly Collection<IMergeInfo> collection;

        public MergeList()
		{
			collection = new Collection<IMergeInfo>();
		}

        public void Add(IMergeInfo item)
        {
            collection.Add(item);
            // The index is looked up after adding, so if the same item was already present the
            // event reports its earlier position.
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, collection.IndexOf(item));
        }

        public void Clear()
        {
            collection.Clear();
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        public bool Contains(IMergeInfo item)
        {
            return collection.Contains(item);
        }

        public void CopyTo(IMergeInfo[] array, int arrayIndex)
        {
            collection.CopyTo(array, arrayIndex);
        }

        public bool Remove(IMergeInfo item)
        {
            // The index has to be taken before removal, since the item is gone afterwards. Remove
            // deletes only the first occurrence, which matches the index IndexOf returned.
            int index = collection.IndexOf(item);
            bool result = collection.Remove(item);
            if (result)
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            return result;
        }
        public int Count { get { return collection.Count; } }

        public bool IsReadOnly { get { return false; } }

        public int IndexOf(IMergeInfo item)
        {
            return collection.IndexOf(item);
        }

        public void Insert(int index, IMergeInfo item)
        {
            collection.Insert(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        public void RemoveAt(int index)
        {
            IMergeInfo item = collection[index];
            collection.RemoveAt(index);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }
		
	    IEnumerator IEnumerable.GetEnumerator() { return collection.GetEnumerator(); }
        public IEnumerator<IMergeInfo> GetEnumerator()
        {
            foreach (var item in collection)
                yield return item;
        }

        public IMergeInfo this[int index]
        {
            get { return collection[index]; }
            // An index equal to Count appends through Insert. A larger index makes Insert throw,
            // and a negative one makes the collection's setter throw.
            set
            {
                if (index < collection.Count)
                {
                    collection[index] = value;
                    OnCollectionChanged(NotifyCollectionChangedAction.Reset);
                }
                else
                    Insert(index,value);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// A Reset notification uses the constructor that takes only the action, because that
        /// action carries no item or index.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, item, index));
        } 

        public object Clone()
        {
            MergeList mergeList = new MergeList();
            // Every entry must be a MergeInfo or the foreach cast throws. The new list has no
            // subscribers yet, so its Add events reach no handler.
            foreach (MergeInfo mergeInfo in this)
                mergeList.Add((MergeInfo)mergeInfo.Clone());

            return mergeList;
        }
    }
}
