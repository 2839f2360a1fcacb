/*
 * Describes a method: its type, index tags, query, help key, sort fields, truncation, domain,
 * initial screen and its search, list and detail screen names. It stores these as a versioned
 * binary record in which elementCount decides which trailing fields are present. Setters for the
 * later fields raise elementCount so that Writer includes them, and Writer itself sets the count
 * from whether index tags exist. After the main record, Writer emits screen records, extra text
 * records, sort records and access records in that order. Screens are set and read by ScreenType
 * and position; setting past the end pads the list with empty names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Interfaces;
using onrType = Pelnemex.Constants.ObjectType;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    [DataContract]
    public class MethodInfo : PelnemexObject
    {
        /// <summary>
        /// The three screen lists hold screen names and are handed to the private SetScreen and
        /// GetScreen as plain string lists.
        /// </summary>
        private ScreenList searchScreenList = new ScreenList();        
        private ScreenList listScreenList = new ScreenList();
        private ScreenList detailScreenList = new ScreenList();        
        private string helpKey;
        private string indexTag = string.Empty;
        private string index2 = string.Empty;
        private string query = string.Empty;
        /// <summary>
        /// sortKey, sortType and sortOrder have no properties; they only pass through Reader and
        /// Writer.
        /// </summary>
        private string sortKey;
        private string sortType;
        private string sortOrder;
        private string sortAdapl;
        private MethodType methodType = MethodType.NormalMethod;
        private TruncationType truncation = TruncationType.Default;
        private string domainName;
        private string initialScreen = string.Empty;
        private string rangeNameIndex = string.Empty;        
        private MethodSortCollection sortList;        
        /// <summary>
        /// Written as one comma-joined string, and only when elementCount exceeds 19.
        /// </summary>
        private IList<IIndexTag> indexTags;

        public MethodInfo()
        {
            // 14 is the base layout; Reader and Writer add field blocks when the count exceeds 14,
            // 17, 18 and 19.
            this.elementCount = 14;            
            sortList = new MethodSortCollection();
            indexTags = new List<IIndexTag>();            
        }

        /// <summary>
        /// The attribute targets the backing field, so subscribers are left out when the object is
        /// serialized.
        /// </summary>
        [field:NonSerialized]
        public event EventHandler MethodTypeChanged;

        [DataMember]
        public MethodType MethodType
        {
            get
            {
                return methodType;
            }

            set
            {
                if (methodType != value)
                {
                    methodType = value;
                    // MethodTypeChanged fires before ObjectChanged, so its handlers run before the
                    // general change notification.
                    if (MethodTypeChanged != null)
                    {
                        MethodTypeChanged(this, new EventArgs());
                    }

                    this.OnObjectChanged();
                }
            }
        }

        private void OnObjectChanged()
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this);
            }
        }

        [DataMember]
        public string IndexTag
        {
            get
            {
                return indexTag;
            }

            set
            {
                if (indexTag != value)
                {
                    indexTag = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string Index2
        {
            get
            {
                return index2;
            }

            set
            {
                if (index2 != value)
                {
                    index2 = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string Query
        {
            get
            {
                return query;
            }

            set
            {
                if (query != value)
                {
                    query = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string HelpKey
        {
            get
            {
                return helpKey;
            }

            set
            {
                if (helpKey != value)
                {
                    helpKey = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string SortAdapl
        {
            get
            {
                return sortAdapl;
            }

            set
            {
                if (sortAdapl != value)
                {
                    sortAdapl = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public TruncationType Truncation
        {
            get
            {
                return truncation;
            }

            set
            {
                if (truncation != value)
                {
                    truncation = value;
                    this.OnObjectChanged();
                    // Raising the count to at least 15 makes Writer include the truncation and
                    // domain block (the count exceeds 14); Math.Max never lowers a larger count.
                    this.elementCount = Math.Max(this.elementCount, 15);
                }
            }
        }

        [DataMember]
        public string DomainName
        {
            get
            {
                return domainName;
            }

            set
            {
                if (domainName != value)
                {
                    domainName = value;
                    this.OnObjectChanged();
                    // 16 also exceeds 14, so it unlocks the same truncation and domain block as
                    // Truncation does.
                    this.elementCount = Math.Max(this.elementCount, 16);
                }
            }
        }

        [DataMember]
        public string InitialScreen
        {
            get
            {
                return initialScreen;
            }

            set
            {
                if (initialScreen != value)
                {
                    initialScreen = value;
                    this.OnObjectChanged();
                    // 18 exceeds 17, so initialScreen is written; the checks are cumulative, so
                    // the earlier blocks are written too.
                    this.elementCount = Math.Max(this.elementCount, 18);
                }
            }
        }

        [DataMember]
        public string RangeNameIndex
        {
            get
            {
                return rangeNameIndex;
            }

            set
            {
                if (rangeNameIndex != value)
                {
                    rangeNameIndex = value;
                    this.OnObjectChanged();
                    // 19 exceeds 18, so rangeNameIndex and every block before it are written.
                    this.elementCount = Math.Max(this.elementCount, 19);
                }
            }
        }

        [DataMember]
        public ScreenList SearchScreenList
        {
            // Neither this list nor ListScreenList has a setter; callers change them in place.
            get { return searchScreenList; }
        }

        [DataMember]
        public ScreenList ListScreenList
        {
            get { return listScreenList; }
        }

        /// <summary>
        /// Leaves the search screen list untouched; only the list and detail screens are emptied.
        /// </summary>
        public void ClearScreens()
        {            
            listScreenList.Clear();
            detailScreenList.Clear();
            this.OnObjectChanged();            
        }

        /// <summary>
        /// ObjectChanged is raised even when no screen of that name was present.
        /// </summary>
        public void DeleteListScreen(Screen.ScreenInfo screenInfo)
        {
            listScreenList.Remove(screenInfo.Name);
            this.OnObjectChanged();
        }

        public void DeleteListScreen(string screenName)
        {
            listScreenList.Remove(screenName);
            this.OnObjectChanged();
        }

        /// <summary>
        /// Removes by the screen's name from the detail list, not from the list screens.
        /// </summary>
        public void Delete(Screen.ScreenInfo screenInfo)
        {
            this.detailScreenList.Remove(screenInfo.Name);
            this.OnObjectChanged();
        }

        public void DeleteDetailScreen(string screenName)
        {
            detailScreenList.Remove(screenName);
            this.OnObjectChanged();
        }

        public void DeleteSearchScreen(string screenName)
        {
            this.searchScreenList.Remove(screenName);
            this.OnObjectChanged();
        }

        [DataMember]
        public ScreenList DetailScreenList
        {
            get
            {                
                return detailScreenList;                
            }

            set
            {
                // Replaces the list without raising ObjectChanged.
                detailScreenList = value;
            }
        }

        [DataMember]
        public MethodSortCollection SortList
        {
            get
            {
                return this.sortList;
            }
            
            set
            {
                this.sortList = value;
            }
        }

        public IList<IIndexTag> IndexTags
        {
            get { return indexTags; }
            set
            {
                // Compares references, so mutating the current list and assigning it back raises
                // nothing; only a different instance triggers the change and lifts the count to
                // 20.
                if (!ReferenceEquals(indexTags, value))
                {
                    indexTags = value;
                    this.OnObjectChanged();
                    this.elementCount = Math.Max(this.elementCount, 20);
                }
            }
        }

        public void RemoveSortField(int index)
        {
            // An index at or beyond Count is ignored silently, with no event raised.
            if (sortList != null && sortList.Count > index)
            {
                sortList.RemoveAt(index);
                this.OnObjectChanged();
            }            
        }

        public MethodSortInfo AddSortField()
        {
            // The new entry is appended with default values and returned, so the caller fills it
            // in.
            MethodSortInfo methodSortInfo = new MethodSortInfo();
            this.sortList.Add(methodSortInfo);
            this.OnObjectChanged();
            return methodSortInfo;
        }

        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Order must match Writer after its two header shorts; the fields are assigned
            // directly, so no events fire.
            this.methodType = (MethodType)binaryReader.ReadInt16();
            this.pelnemexObjectTextList[0].Text = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.indexTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.index2 = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.query = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.helpKey = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.sortKey = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.sortType = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.sortOrder = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.sortAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);

            // The count read from the header decides which optional blocks follow, using the same
            // thresholds as Writer.
            if (elementCount > 14)
            {
                int truncationInt = binaryReader.ReadInt16();                
                // Stored values below 1 are raised to 1, so a stored 0 reads back as 1.
                this.truncation = (TruncationType)(truncationInt >= 1 ? truncationInt : 1);
                this.domainName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }

            if (elementCount > 17)
            {
                initialScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);                
            }

            if (elementCount > 18)
            {
                rangeNameIndex = PelnemexFileIO.StringReader(binaryReader, characterSet);                
            }

            if (elementCount > 19)
            {
                // Each comma-separated piece becomes a tag appended to the existing list; "a,b"
                // adds two tags, and an empty string adds one empty tag.
                foreach (string indexTagString in PelnemexFileIO.StringReader(binaryReader, characterSet).Split(','))
                {
                    indexTags.Add(new IndexTag(indexTagString));
                }
            }
        }

        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // Makes the tag field's presence follow the data: with no tags a count of 20 drops to
            // 19, so the field is omitted; with tags the count rises to at least 20. This changes
            // the stored count permanently.
            if (indexTags == null || indexTags.Count == 0)
            {
                elementCount = Math.Min(elementCount, 19);
            }
            else
            {
                elementCount = Math.Max(elementCount, 20);
            }

            binaryWriter.Write((short)onrType.Method);
            binaryWriter.Write((short)elementCount);
            binaryWriter.Write((short)methodType);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectTextList[0].Text);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, indexTag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, index2);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, query);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, helpKey);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, sortKey);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, sortType);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, sortOrder);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, sortAdapl);

            if (elementCount > 14)
            {
                binaryWriter.Write((short)truncation);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.domainName);
            }

            if (elementCount > 17)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.initialScreen);
            }

            if (elementCount > 18)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.rangeNameIndex);
            }

            if (elementCount > 19)
            {
                // Each tag is joined through its ToString form.
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, string.Join(",", indexTags));
            }

            // Written only when any screen list is non-empty. In that case one search record and
            // one list record are always written, holding the first entry or an empty string,
            // followed by one record for every detail screen.
            if (searchScreenList.Count > 0 || listScreenList.Count > 0 || detailScreenList.Count > 0)
            {
                binaryWriter.Write((short)onrType.MethodScreen);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, searchScreenList.Count > 0 ? searchScreenList[0].ToString() : string.Empty);

                binaryWriter.Write((short)onrType.MethodScreen);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, listScreenList.Count > 0 ? listScreenList[0].ToString() : string.Empty);
                
                foreach (string detailScreen in detailScreenList)
                {
                    binaryWriter.Write((short)onrType.MethodScreen);
                    binaryWriter.Write((short)1);
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, detailScreen);
                }                
            }

            // Starts at 1 because the first text was written inline in the main record.
            for (int i = 1; i < this.pelnemexObjectTextList.Count; i++)
            {
                binaryWriter.Write((short)onrType.MethodText);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectTextList[i].ToString());
            }  

            // Each sort entry writes its own header and fields.
            foreach (MethodSortInfo methodSortInfo in this.sortList)
            {
                methodSortInfo.Writer(binaryWriter, characterSet);
            }

            foreach (AccessInfo accessInfo in AccessList)
            {
                // The access entry's ObjectType is overwritten in place before it is written.
                accessInfo.ObjectType = onrType.MethodRole;
                accessInfo.Writer(binaryWriter, characterSet);
            }                     
        }

        /// <summary>
        /// Appends without checking for duplicates.
        /// </summary>
        public void AppendDetailScreen(string screen)
        {
            detailScreenList.Add(screen);
            this.OnObjectChanged();
        }

        /// <summary>
        /// Moves the source so it sits just before the destination. [A,B,C] moving C to A gives
        /// [C,A,B], and moving A to C gives [B,A,C]. Nothing happens when the destination is absent
        /// or equal to the source.
        /// </summary>
        public void MoveDetailScreen(string sourceScreenName, string destinationScreenName)
        {
            if (!detailScreenList.Contains(destinationScreenName) || sourceScreenName == destinationScreenName) return;
            detailScreenList.Remove(sourceScreenName);
            int index = detailScreenList.IndexOf(destinationScreenName);
            detailScreenList.Insert(index, sourceScreenName);
            this.OnObjectChanged();
        }

        /// <summary>
        /// Exact, case-sensitive match against every text, the first one included; each text is
        /// cast to LanguageText.
        /// </summary>
        public bool ContainsDescription(string description)
        {
            foreach (ILanguageText languageText in this.pelnemexObjectTextList)
            {
                if (((LanguageText)languageText).Text == description) return true;
            }
            return false;            
        }

        /// <summary>
        /// Returns right after removing the first match, so the loop never continues over the
        /// modified list; returns false when no name matches.
        /// </summary>
        public bool RemoveDetailScreen(string screenName)
        {
            foreach (string detailScreen in detailScreenList)
            {
                if (detailScreen == screenName)
                {
                    detailScreenList.Remove(detailScreen);
                    this.OnObjectChanged();
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Within range, the name is replaced only when it differs ignoring case, so a case-only
        /// change leaves the stored name alone. Past the end, empty names pad the list: with Count
        /// 1 and index 3, two empties are added and the name lands at 3.
        /// </summary>
        private void SetScreen(List<string> list, string screenName, int index)
        {
            if (index < list.Count)
            {
                if (string.Compare(screenName, list[index], StringComparison.OrdinalIgnoreCase) != 0)
                {
                    list[index] = screenName;
                    this.OnObjectChanged();
                }
            }
            else
            {
                while (index > list.Count)
                {
                    list.Add(string.Empty);
                }

                list.Add(screenName);
                this.OnObjectChanged();
            }
        }

        /// <summary>
        /// ScreenType values other than these three are ignored without effect.
        /// </summary>
        public void SetScreen(ScreenType screenType, string screenName, int index)
        {
            switch (screenType)
            {
                case ScreenType.Detail:
                    SetScreen(detailScreenList, screenName, index);
                    return;
                case ScreenType.List:
                    SetScreen(listScreenList, screenName, index);
                    return;
                case ScreenType.Search:
                    SetScreen(searchScreenList, screenName, index);
                    return;
            }
        }

        /// <summary>
        /// An index at or past the end yields an empty string, matching the padding SetScreen uses.
        /// </summary>
        private string GetScreen(List<string> list, int index)
        {
            if (index < list.Count) return list[index];
            return string.Empty;
        }

        public string GetScreen(ScreenType screenType, int index)
        {
            switch (screenType)
            {
                case ScreenType.Detail:
                    return GetScreen(detailScreenList, index);
                case ScreenType.List:
                    return GetScreen(listScreenList, index);
                case ScreenType.Search:
                    return GetScreen(searchScreenList, index);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// After the memberwise copy, each screen list, the text list, the access list and the sort
        /// list are cloned; indexTags becomes a new list holding the same tag objects. Null screen
        /// lists stay null.
        /// </summary>
        public object Clone()
        {
            MethodInfo methodInfo = (MethodInfo)this.MemberwiseClone();
            methodInfo.searchScreenList = (ScreenList)this.searchScreenList?.Clone();
            methodInfo.listScreenList = (ScreenList)this.listScreenList?.Clone();
            methodInfo.detailScreenList = (ScreenList)this.detailScreenList?.Clone();
            methodInfo.indexTags = this.indexTags == null ? null : new List<IIndexTag>(this.indexTags);
            methodInfo.TextList = (LanguageTextCollection)((ICloneable)this.TextList).Clone();
            methodInfo.AccessList = (AccessInfoList)((ICloneable)this.AccessList).Clone();
            methodInfo.SortList = (MethodSortCollection)this.SortList.Clone();                        
            return methodInfo;
        }


        public override void Validate()
        {
        }
    }
}
