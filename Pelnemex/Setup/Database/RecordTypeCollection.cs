using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Newtonsoft.Json;

using System.Runtime.Serialization;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {
    /// <summary>
    /// A collection of record types, keyed by their names.
    /// </summary>
    [Serializable]
    [JsonObject]
    [CollectionDataContract]
    public class RecordTypeCollection : IRecordTypeCollection, INotifyCollectionChanged {
        #region Data Members
        /// <summary>
        /// Entries are keyed by Name using the dictionary's default, case-sensitive comparer. A
        /// name can occur only once and must not be null.
        /// </summary>
        readonly Dictionary<string, IRecordTypeInfo> recordTypes = new Dictionary<string, IRecordTypeInfo>();
        #endregion Data Members

        /// <summary>
        /// Indicates that the collection has changed in one way or another
        /// </summary>
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        void OnCollectionChanged(NotifyCollectionChangedAction action) {
            if (CollectionChanged != null) {
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(action));
            }
        }

        void OnCollectionChanged(NotifyCollectionChangedAction action, object item) {
            if (CollectionChanged != null) {
                CollectionChanged(this,
                    new NotifyCollectionChangedEventArgs(action, item));
            }
        }
        #region Data Properties

        /// <summary>
        /// Gets or sets the items
        /// </summary>
        [DataMember]
        public IEnumerable<IRecordTypeInfo> Values {
            // The setter appends to the existing entries rather than replacing them. A duplicate
            // name throws ArgumentException part way through, leaving the earlier items added.
            get {
                return recordTypes.Values;
            }
            set {
                foreach (var recordType in value) {
                    Add(recordType);
                }
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Get an object by index.
        /// </summary>
        /// <param name="index">Index within the list</param>
        /// <returns>Returns the object at the given index</returns>
        public IRecordTypeInfo Get(int index) {
            // An index out of range yields a default pair whose Value is null, so this returns
            // null instead of throwing. Dictionary enumeration order is not guaranteed, so an
            // index is not a stable position.
            return recordTypes.ElementAtOrDefault(index).Value;
        }
        /// <summary>
        /// Gets the count of items in the collection.
        /// </summary>
        /// <value>The count of items.</value>
        [IgnoreDataMember]
        public int Count {
            get {
                return recordTypes.Count;
            }
        }
        #endregion IEnumerable Members
        #endregion Data Properties
        #region Methods

        #region RecordType operations
        /// <summary>
        /// Gets the IRecordTypeInfo with the specified name.
        /// </summary>
        /// <value>The IRecordTypeInfo with the specified name.</value>
        public IRecordTypeInfo this[string name] {
            get {
                IRecordTypeInfo result = null;
                // A null, empty or whitespace name returns null, and so does an unknown name.
                // Neither case throws.
                if (!string.IsNullOrWhiteSpace(name)) {
                    recordTypes.TryGetValue(name, out result);
                }

                return result;
            }
        }

        /// <summary>
        /// Whether the record type with the supplied name exists in the collection.
        /// </summary>
        public bool Contains(string name) {
            // Unlike the indexer, this passes the name straight to the dictionary, so a null name
            // throws ArgumentNullException.
            return recordTypes.ContainsKey(name);
        }

        /// <summary>
        /// Remove all entries from the collection.
        /// </summary>
        public void Clear() {
            recordTypes.Clear();
            // Reset carries no items. Listeners must rebuild their state from the collection.
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Add the RecordType object to the collection
        /// </summary>
        public void Add(IRecordTypeInfo recordType) {
            if (recordType == null) {
                throw new ArgumentException("Parameter 'recordType' was null");
            }

            // A duplicate name throws ArgumentException and a null Name throws
            // ArgumentNullException. In both cases no Add event is raised, because it follows a
            // successful insert.
            recordTypes.Add(recordType.Name, recordType);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, recordType);
        }

        /// <summary>
        /// Remove the RecordType object from the collection.
        /// </summary>
        public void Remove(IRecordTypeInfo recordType) {
            // ContainsValue scans every entry. An item that is not present is ignored silently,
            // and no event is raised.
            if (recordTypes.ContainsValue(recordType)) {
                recordTypes.Remove(recordType.Name);
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, recordType);
            }
        }

        /// <summary>
        /// Register when a tag has been renamed so that we can update our collection of RecordTypes 
        /// </summary>
        public void RenameTag(string oldTag, string newTag) {
            // Only records holding oldTag change. Because Tags is a set, a record that already has
            // newTag ends up with one copy. No CollectionChanged event is raised for a rename.
            foreach (var RecordTypeInfo in recordTypes.Values) {
                if (RecordTypeInfo.Tags.Contains(oldTag)) {
                    RecordTypeInfo.Tags.Remove(oldTag);
                    RecordTypeInfo.AddTag(newTag);
                }

            }
        }
        #endregion RecordType operations

        #region IEnumerable members
        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>Enumerator for the record types.</returns>
        public IEnumerator<IRecordTypeInfo> GetEnumerator() {
            return recordTypes.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return recordTypes.Values.GetEnumerator();
        }
        #endregion IEnumerable members
        #endregion Methods
    }
}
