namespace Pelnemex.Setup.Database
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.Serialization;
    using Pelnemex.Interfaces;
    using Pelnemex.Constants;

    /// <summary>
    /// Contains a collection of fieldinfo objects.
    /// Access the objects by using thier tags.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(FieldInfo))]
    public class FieldInfoCollection : IFieldInfoCollection, INotifyCollectionChanged
    {
        /// <summary>
        /// Holds one field per distinct non-empty tag. Count, Get, the indexer and all tag-based
        /// queries see only these entries. Fields with an empty or repeated tag are kept in
        /// invalidTagList and appear only through Values.
        /// </summary>
        private readonly Dictionary<string, IFieldInfo> tagDictionary;
        /// <summary>
        /// The first field added under a name keeps the entry. Later fields with the same name are
        /// not reachable through GetByName.
        /// </summary>
        private readonly Dictionary<string, IFieldInfo> fieldNamesDictionary;
        /// <summary>
        /// linkrefDictionary, groupsDictionary and nonPersistentList are built on first use.
        /// InvalidateLookups sets them to null whenever fields are added or removed, so the next
        /// query rebuilds them.
        /// </summary>
        private Dictionary<string, IFieldInfo> linkrefDictionary;
        private ILookup<string, IFieldInfo> groupsDictionary;
        private List<IFieldInfo> invalidTagList;
        private readonly string databaseName;
        private SortedSet<string> nonPersistentList;

        public FieldInfoCollection() : this("")
        {
        }

        public FieldInfoCollection(string databaseName)
        {
            this.databaseName = databaseName;
            fieldNamesDictionary = new Dictionary<string, IFieldInfo>();
            tagDictionary = new Dictionary<string, IFieldInfo>();
        }

        /// <summary>
        /// NonSerialized keeps subscribers out of the serialized graph. A deserialized collection
        /// raises no events until handlers subscribe again.
        /// </summary>
        [NonSerialized]
        private NotifyCollectionChangedEventHandler collectionChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { collectionChanged += value; }
            remove { collectionChanged -= value; }
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (collectionChanged != null)
            {
                collectionChanged(this, new NotifyCollectionChangedEventArgs(action));
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            if (collectionChanged != null)
            {
                collectionChanged(this, new NotifyCollectionChangedEventArgs(action, item, index));
            }
        }

        /// <summary>
        /// Gets a collection of values.
        /// </summary>
        [DataMember]
        public IEnumerable<IFieldInfo> Values
        {
            get
            {
                // Entries with invalid tags follow the valid ones, so enumerating Values can yield
                // more items than Count reports.
                if (invalidTagList != null)
                {
                    return tagDictionary.Values.Concat(invalidTagList);
                }
                return tagDictionary.Values;
            }
            set
            {
                // Clear runs first, so assigning Values replaces the content and raises Reset.
                // Each item then goes through Add, which sorts it into tagDictionary or
                // invalidTagList again.
                Clear();
                foreach (var item in value)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Gets a value on the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IFieldInfo Get(int index)
        {
            // The position follows the dictionary's enumeration order over valid tags only. An
            // index out of range yields the default pair, whose Value is null.
            var pair = tagDictionary.ElementAtOrDefault(index);
            return pair.Value;
        }

        /// <summary>
        /// Gets the number of elements contained in the FieldInfoCollection
        /// </summary>
        [IgnoreDataMember]
        public int Count
        {
            get { return tagDictionary.Count; }
        }

        /// <summary>
        /// Gets the <see cref="IFieldInfo"/> object for the given <paramref name="tag"/>.
        /// </summary>
        [IgnoreDataMember]
        public IFieldInfo this[string tag]
        {
            get
            {
                IFieldInfo fieldInfo = null;
                // A null, empty or whitespace tag returns null here. Contains, by contrast, passes
                // its tag straight to ContainsKey, which throws on null.
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    tagDictionary.TryGetValue(tag, out fieldInfo);
                }
                return fieldInfo;
            }
        }

        /// <summary>
        /// Determines whether the collection contains a <see cref="FieldInfo"/> with the given <paramref name="tag"/>.
        /// </summary>
        public bool Contains(string tag)
        {
            return tagDictionary.ContainsKey(tag);
        }

        /// <summary>
        /// Removes all fieldinfo objects
        /// </summary>
        public void Clear()
        {
            tagDictionary.Clear();
            fieldNamesDictionary.Clear();
            if (linkrefDictionary != null)
            {
                linkrefDictionary.Clear();
            }
            // An ILookup cannot be emptied, so the cached one is dropped and the next GetByGroup
            // builds a new one.
            groupsDictionary = null;
            if (invalidTagList != null)
            {
                invalidTagList.Clear();
            }
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Add a <see cref="IFieldInfo"/> to this collection.
        /// </summary>
        /// <param name="fieldInfo">Element to add.</param>
        public void Add(IFieldInfo fieldInfo)
        {
            // A null argument throws ArgumentException. A field with an empty tag, or with a tag
            // already present, is still kept in invalidTagList and is still indexed by name.
            if (fieldInfo != null)
            {
                if (string.IsNullOrEmpty(fieldInfo.Tag) || tagDictionary.ContainsKey(fieldInfo.Tag))
                {
                    if(invalidTagList == null)
                    {
                        invalidTagList = new List<IFieldInfo>();
                    }
                    invalidTagList.Add(fieldInfo);
                }
                else
                {
                    tagDictionary.Add(fieldInfo.Tag, fieldInfo);
                }
                AddFieldInfoByName(fieldInfo);
                InvalidateLookups();
            }
            else
            {
                throw new ArgumentException("Parameter 'fieldInfo' was null");
            }
        }

        /// <summary>
        /// Moves entries of invalidTagList into tagDictionary once their tag is non-empty and free.
        /// That happens, for example, when a tag is assigned after Add or when the clashing field
        /// is removed. FindAll returns a copy, so removing from invalidTagList inside the loop is
        /// allowed. No CollectionChanged event is raised.
        /// </summary>
        public void Refresh()
        {
            if (invalidTagList != null)
            {
                foreach (var fieldInfo in invalidTagList.FindAll(f => !string.IsNullOrEmpty(f.Tag) && !tagDictionary.ContainsKey(f.Tag)))
                {
                    // Two waiting entries can share a tag. The first is moved, then this check
                    // sees the tag as taken and leaves the second in invalidTagList.
                    if (tagDictionary.ContainsKey(fieldInfo.Tag))
                    {
                        continue;
                    }
                    tagDictionary.Add(fieldInfo.Tag, fieldInfo);
                    invalidTagList.Remove(fieldInfo);
                }
                InvalidateLookups();
            }
        }

        private void AddFieldInfoByName(IFieldInfo fieldInfo)
        {
            string fieldName = fieldInfo.Name;
            if (!string.IsNullOrEmpty(fieldName) && !fieldNamesDictionary.ContainsKey(fieldName))
            {
                fieldNamesDictionary.Add(fieldName, fieldInfo);
                // The event fires only when the name is new, so fields with an empty or repeated
                // name are added without notification. The index -1 marks an unknown position.
                OnCollectionChanged(NotifyCollectionChangedAction.Add, fieldInfo, -1);
            }
        }

        private void InvalidateLookups()
        {
            linkrefDictionary = null;
            groupsDictionary = null;
            nonPersistentList = null;
        }

        /// <summary>
        /// Removes the fieldinfo object from the current <see cref="FieldInfoCollection"/>
        /// </summary>
        public void Remove(IFieldInfo fieldInfo)
        {
            bool removed = false;
            // ContainsValue scans every entry. The name entry is removed only when it points to
            // this very instance, so a different field registered under that name keeps it.
            if (tagDictionary.ContainsValue(fieldInfo))
            {
                removed = tagDictionary.Remove(fieldInfo.Tag);
            }
            else if (invalidTagList != null && invalidTagList.Contains(fieldInfo))
            {
                removed = invalidTagList.Remove(fieldInfo);
            }
            if (removed)
            {
                IFieldInfo named;
                if (!string.IsNullOrEmpty(fieldInfo.Name) && fieldNamesDictionary.TryGetValue(fieldInfo.Name, out named) && named == fieldInfo)
                {
                    fieldNamesDictionary.Remove(fieldInfo.Name);
                }
                InvalidateLookups();
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, fieldInfo, -1);
            }
        }

        /// <summary>
        /// Retrieves the <see cref="IFieldInfo"/> object for the field with the give LinkRef value
        /// </summary>
        /// <param name="linkRefTag">The <see cref="FieldInfo"/> LinkRef value</param>
        /// <returns>A fieldinfo object of null</returns>
        public IFieldInfo GetByLinkRef(string linkRefTag)
        {
            CheckParameterIsNotNullOrEmpty(linkRefTag, "linkRefTag");

            if (linkrefDictionary == null)
            {
                CreateLinkRefDictionary();
            }
            IFieldInfo fieldInfo = null;
            linkrefDictionary.TryGetValue(linkRefTag, out fieldInfo);
            return fieldInfo;
        }

        private void CreateLinkRefDictionary()
        {
            if (linkrefDictionary == null)
            {
                linkrefDictionary = new Dictionary<string, IFieldInfo>();
                foreach (var fi in tagDictionary.Values)
                {
                    if (fi.IsLinked && !string.IsNullOrEmpty(fi.LinkRefTag))
                    {
                        // Uses indexer assignment rather than Add, so a repeated LinkRefTag
                        // overwrites instead of throwing and the field enumerated last wins.
                        linkrefDictionary[fi.LinkRefTag] = fi;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the <see cref="IFieldInfo"/> object for the field with the given name
        /// </summary>
        /// <param name="fieldName">The fieldinfo name</param>
        /// <returns>A fieldinfo object of null if there is no field with such name</returns>
        public IFieldInfo GetByName(string fieldName)
        {
            CheckParameterIsNotNullOrEmpty(fieldName, "fieldName");
            IFieldInfo field = null;
            fieldNamesDictionary.TryGetValue(fieldName, out field);
            return field;
        }

        /// <summary>
        /// Retrieves the <see cref="IFieldInfo"/> object for a field with the given name in the specified language.
        /// if the language is set to 0 (neutral) it will also search in unibased dbs.
        /// </summary>
        /// <param name="fieldName">The fieldinfo name</param>
        /// <param name="language">Language to search in</param>
        /// <returns>A fieldinfo object of null if there is no field with such name in that specific language</returns>
        public IFieldInfo GetByName(string fieldName, LanguageType language)
        {
            CheckParameterIsNotNullOrEmpty(fieldName, "fieldName");
            IFieldInfo fieldInfo = null;
            // For English the name index is tried first. Any other language, or an English miss,
            // falls back to a scan of each field's TextList that returns the first match.
            if (language == LanguageType.English)
            {
                fieldInfo = GetByName(fieldName);
            }
            if (fieldInfo == null)
            {
                fieldInfo = tagDictionary.Values.FirstOrDefault(fi => fi.TextList.HasLanguage(language) && fi.TextList.GetText(language) == fieldName);
            }
            return fieldInfo;
        }

        /// <summary>
        /// Retrieves the <see cref="IFieldInfo"/> object for the field with the given tag value
        /// </summary>
        /// <param name="tag">The <see cref="FieldInfo"/> tag value</param>
        /// <returns>A fieldinfo object of null</returns>
        public IFieldInfo GetByTag(string tag)
        {
            CheckParameterIsNotNullOrEmpty(tag, "tag");
            // Scans tagDictionary with ordinal comparison, so fields in invalidTagList are never
            // found. Unlike the indexer, a null or empty tag throws here.
            return tagDictionary.Values.FirstOrDefault(fi => fi.Tag == tag);
        }

        /// <summary>
        /// Retrieves the <see cref="IFieldInfo"/> objects for the fields that have the given group
        /// </summary>
        /// <param name="name">The group value</param>
        /// <returns>A fieldinfo object of null</returns>
        public IEnumerable<IFieldInfo> GetByGroup(string name)
        {
            if (groupsDictionary == null)
            {
                CheckParameterIsNotNullOrEmpty(name, "name");
                groupsDictionary = tagDictionary.Values.ToLookup(fi => fi.GroupName);
            }
            // A group with no fields yields an empty sequence rather than null, because an ILookup
            // answers an unknown key that way.
            return groupsDictionary[name];
        }

        /// <summary>
        /// Retrieves the <see cref="IFieldInfo"/> object for the field that has merge to the given tag
        /// </summary>
        /// <param name="tag">The merge value</param>
        /// <returns>A fieldinfo object of null</returns>
        public IFieldInfo GetByMergeTag(string tag)
        {
            CheckParameterIsNotNullOrEmpty(tag, "tag");

            // Returns the first linked field whose merge list has an entry with a Destination
            // equal to tag.
            return tagDictionary.Values
                .Where(fi => fi.IsLinked && fi.MergeTagList.Count > 0)
                .FirstOrDefault(fi => fi.MergeTagList.FirstOrDefault(mi => mi.Destination == tag) != null);
        }


        /// <summary>
        /// Get all fields that have a default value
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IFieldInfo> GetDefaultValueFields()
        {
            // Both None and Undefined mean the field has no default value.
            return tagDictionary.Values.Where(fieldInfo => fieldInfo.DefaultType != Pelnemex.Constants.DefaultType.None && fieldInfo.DefaultType != Pelnemex.Constants.DefaultType.Undefined);
        }

        /// <summary>
        /// Validates that the parameter value is not null. It throws an <see cref="ArgumentException"/> when the value is null or empty
        /// </summary>
        /// <param name="paramValue">The value to validate</param>
        /// <param name="paramName">The name of the parameter being validated</param>
        private void CheckParameterIsNotNullOrEmpty(string paramValue, string paramName)
        {
            if (string.IsNullOrEmpty(paramValue))
            {
                // The database name in the message identifies which database failed the check.
                throw new ArgumentException(string.Format("was null or empty in database {0}", databaseName), paramName);
            }
        }

        /// <summary>
        /// Determines whether a fieldinfo with tag is non persistent or not.
        /// </summary>
        /// <param name="tag">The fieldinfo tag</param>
        /// <returns>True when the field is non persistent, otherwise false</returns>
        public bool IsNonPersistent(string tag)
        {
            if (nonPersistentList == null)
            {
                CreateNonPersistentList();
            }
            return nonPersistentList.Contains(tag);
        }

        /// <summary>
        /// Determines if field is multi lingual or not
        /// </summary>
        /// <param name="tag">The fieldinfo tag</param>
        /// <returns></returns>
        public bool IsMultiLingual(string tag)
        {
            // The tag must be non-empty and present in tagDictionary.
            return GetByTag(tag).IsMultiLingual;
        }

        public IEnumerable<IFieldInfo> GetAutomaticNumberingFields()
        {
            return tagDictionary.Values.Where(fieldInfo => fieldInfo.AutoNumberCalculateMoment != AutomaticNumberAssignmentMomentType.Never && fieldInfo.AutoNumberCalculateMoment != AutomaticNumberAssignmentMomentType.Undefined);
        }

        public IEnumerable<IFieldInfo> GetTemporaryFields()
        {
            return tagDictionary.Values.Where(fieldInfo => fieldInfo.Type == FieldTypeEnum.Temporary);
        }

        /// <summary>
        /// A field counts as non-persistent when it is linked with a LinkRefTag or is Temporary. It
        /// also counts when another linked field refers to its tag as a merge-tag destination, a
        /// write-back source or a merge-list destination. Values includes invalid-tag entries, and
        /// the nested scan grows with the square of the field count.
        /// </summary>
        private void CreateNonPersistentList()
        {
            nonPersistentList = new SortedSet<string>();
            foreach (var fi in Values)
            {
                string source = fi.Tag;
                if (fi.IsLinked && !string.IsNullOrWhiteSpace(fi.LinkRefTag))
                {
                    nonPersistentList.Add(source);
                }
                else if (fi.Type == FieldTypeEnum.Temporary)
                {
                    nonPersistentList.Add(source);
                }
                else
                {
                    foreach (var fiSource in Values)
                    {
                        if (fiSource != fi && fiSource.IsLinked)
                        {
                            // Stays true while no reference to the current tag has been found.
                            // Once it turns false, the remaining lists of this other field are not
                            // searched.
                            bool hasMergeInfoWithSource = true;
                            foreach (var mi in fiSource.MergeTagList)
                            {
                                if (mi.Destination == source)
                                {
                                    hasMergeInfoWithSource = false;
                                    break;
                                }
                            }
                            if (hasMergeInfoWithSource)
                            {
                                foreach (var mi in fiSource.WriteBackTagList)
                                {
                                    if (mi.Source == source)
                                    {
                                        hasMergeInfoWithSource = false;
                                        break;
                                    }
                                }
                            }
                            if (hasMergeInfoWithSource)
                            {
                                foreach (var mi in fiSource.MergeListList)
                                {
                                    if (mi.Destination == source)
                                    {
                                        hasMergeInfoWithSource = false;
                                        break;
                                    }
                                }
                            }
                            if (!hasMergeInfoWithSource)
                            {
                                nonPersistentList.Add(source);
                                // One referencing field is enough, so the scan over the other
                                // fields stops here.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a two-character tag not yet used in this collection or in fallbackCollection. The
        /// first character is mostSignificantChars[seed / 62] and the second is separator[seed %
        /// 62]. So seed 0 gives mostSignificantChars[0] followed by 'a', and seed 63 gives
        /// mostSignificantChars[1] followed by 'b'.
        /// </summary>
        private string CreateUniqueTag(FieldInfoCollection fallbackCollection, string mostSignificantChars, ref int seed)
        {
            const string separator = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string tag;
            bool found;
            do
            {
                int majorSeed = seed / separator.Length;
                if (majorSeed > mostSignificantChars.Length)
                {
                    throw new Exception("Unable to generate unique tag.");
                }

                tag = new string(new char[] { mostSignificantChars[majorSeed], separator[seed % separator.Length] });
                found = this[tag] != null;
                if (!found && fallbackCollection != null)
                {
                    found = fallbackCollection[tag] != null;
                }
                // seed is passed by ref and moves past every value tried. CreateParentGroups adds
                // its new groups only at the end, so the lookups alone would not stop it from
                // handing out the same tag twice.
                ++seed;
            }
            while (found);
            return tag;
        }

        /// <summary>
        /// Gives every field that has a GroupName a ParentGroup. The parent is looked up by name
        /// here first, then in fallbackCollection. If the field found there is not of type Group,
        /// the name becomes "group." plus the group name and is looked up again, in this collection
        /// only. For example, a Text field named "Address" makes children of group "Address" point
        /// to a field named "group.Address". Every entry of Values must be a FieldInfo, or the cast
        /// in the loop throws.
        /// </summary>
        internal void CreateParentGroups(FieldInfoCollection fallbackCollection)
        {
            int seed = 0;
            Dictionary<string, IFieldInfo> fieldsToCreate = null;
            foreach (FieldInfo fi in Values)
            {
                string groupName = fi.GroupName;
                if (!string.IsNullOrEmpty(groupName))
                {
                    var parentFi = GetByName(groupName);
                    if (parentFi == null && fallbackCollection != null)
                    {
                        parentFi = fallbackCollection.GetByName(groupName);
                    }
                    if (parentFi != null && parentFi.Type != FieldTypeEnum.Group)
                    {
                        groupName = "group." + groupName;
                        parentFi = GetByName(groupName);
                    }
                    if (parentFi == null)
                    {
                        if (fieldsToCreate == null)
                        {
                            fieldsToCreate = new Dictionary<string, IFieldInfo>();
                        }
                        // A missing parent is created once per group name and shared by all of its
                        // children. The first child seen supplies its DatabaseInfo.
                        if (!fieldsToCreate.TryGetValue(groupName, out parentFi))
                        {
                            parentFi = new FieldInfo
                            {
                                Tag = CreateUniqueTag(fallbackCollection, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", ref seed),
                                Name = groupName,
                                Type = FieldTypeEnum.Group,
                                DatabaseInfo = fi.DatabaseInfo
                            };
                            fieldsToCreate.Add(groupName, parentFi);
                        }
                    }
                    fi.ParentGroup = parentFi;
                }
            }

            // New groups are added only after the loop. Calling Add inside the foreach would
            // change tagDictionary or invalidTagList while Values enumerates them and throw
            // InvalidOperationException.
            if (fieldsToCreate != null)
            {
                foreach (var fi in fieldsToCreate.Values)
                {
                    Add(fi);
                }
            }
        }
    }
}
