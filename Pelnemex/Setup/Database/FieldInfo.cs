/*
 * Holds the setup definition of one database field (its tag, type, length, link to another
 * database, related-term tags, screens, enumeration values, auto-numbering settings and
 * per-language texts) and writes it to and reads it from a binary stream. Most property setters
 * store a value only when it differs, raise ObjectChanged, and lift elementCount to one more than
 * the slot index that property occupies in the binary layout, so Writer knows how many leading
 * slots to emit. Writer first lowers elementCount while the highest slots hold empty or default
 * values, then writes each slot below the count in a fixed order, then appends one record per list
 * entry. Reader consumes the same slots behind the same thresholds, so the two methods must skip
 * and order slots identically. Several derived flags are worked out from DatabaseInfo on first
 * read and cached in nullable fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Exceptions;

namespace Pelnemex.Setup.Database
{
	[Serializable]
	[DataContract]
	public class FieldInfo : PelnemexObject, IFieldInfo, ICloneable
	{
        /// <summary>
        /// Serves both as a type code and as an elementCount floor. Reader treats a stored type of
        /// 13 as an enumeration marker, IsEnumeration pushes this value into Type, and
        /// MultiOccurrenceLink uses it as its floor because that flag sits in slot 12 (index plus
        /// one gives 13).
        /// </summary>
        public const int OldEnumerateFieldType = 13;

        /// <summary>
        /// If set to true, only tags of 2 characters length are allowed
        /// </summary>
        public static bool EnforceTwoCharacterTags = true;

        /// <summary>
        /// Invalid (field) name characters 
        /// </summary>
        public static char[] InvalidNameCharacters = new[] { ' ', '&', '<', '>', '\'', '"', '*', '?' };

	    /// <summary>
	    /// Construktor.
	    /// </summary>
		public FieldInfo()
		{
            // Starting at 3 keeps slots 0 to 2 (composed link path, link index tag, tag) in the
            // written layout even when no setter has run. The setters only raise the count with
            // Math.Max, while Writer is what lowers it again before writing.
            elementCount = 3;

			// Adds one empty LanguageText per LanguageType value, in Enum.GetValues order
			// (ascending numeric value), so each multilingual list already has the slots that the
			// (int)language indexers and the sequential Add...Text methods expect. Positions match
			// (int)language only when the enum values run contiguously from zero.
			foreach (LanguageType language in Enum.GetValues(typeof(LanguageType)))
			{
				defaultsList.Add(new LanguageText(language, string.Empty));
				methodTextList.Add(new LanguageText(language, string.Empty));
				screenLabelTextList.Add(new LanguageText(language, string.Empty));
				RelationTextList.Add(new LanguageText(language, string.Empty));
				ReverseRelationTextList.Add(new LanguageText(language, string.Empty));
			}

            // The three merge lists forward their CollectionChanged to OnObjectChanged(s), so
            // adding or removing entries directly on MergeTagList, WriteBackTagList or
            // MergeListList also reaches the change notification, not only calls made through
            // AddMergeInfo and DeleteMergeInfo.
            mergeTagList = new MergeList();
		    mergeTagList.CollectionChanged += (s, e) => OnObjectChanged(s);

            writeBackTagList = new MergeList();
            writeBackTagList.CollectionChanged += (s, e) => OnObjectChanged(s);

		    mergeListList = new MergeList();
            mergeListList.CollectionChanged += (s, e) => OnObjectChanged(s);
		}

	    /// <summary>
	    /// Rights set on the field itself win. Only when the base class finds no explicit rule
	    /// (null) is the owning database asked, so DatabaseInfo must be set for a field that has no
	    /// entry of its own. A null from both levels is returned unchanged and means that no rule
	    /// applies.
	    /// </summary>
	    public override bool? WriteAccess(string user, IEnumerable<string> groups)
	    {
	        bool? writeAccess = base.WriteAccess(user, groups);
	        if (writeAccess == null)
	        {
	            // no explicit right on the field itself, check database info
	            writeAccess = DatabaseInfo.WriteAccess(user, groups);
	        }
            return writeAccess;
	    }

	    /// <summary>
	    /// Lets outside code raise ObjectChanged for this field without changing any property, for
	    /// example after editing an entry held inside one of its collections.
	    /// </summary>
	    public void OnPropertyChanged()
	    {
	        OnObjectChanged();
	    }

	    /// <summary>
	    /// Raises ObjectChanged with this field as sender. Every setter and list method in the
	    /// class funnels its notification through here.
	    /// </summary>
	    private void OnObjectChanged()
		{
			if (ObjectChanged != null)
				ObjectChanged(this);
		}

		#region linked directory

		/// <summary>
		/// One of the three parts of the link target. GetLinkedPath joins the parts for Writer, and
		/// Reader splits the stored path back into them. The setter compares against the raw value,
		/// while the getter returns it trimmed.
		/// </summary>
		private string linkedDirectory = string.Empty;

		[DataMember]
		public string LinkedDirectory
		{
			get 
			{ 
				return linkedDirectory.Trim(); 
			}
			set
			{
				// All three link parts share slot 0 as one composed string, so a change to any of
				// them lifts elementCount to at least 1.
				if (value != linkedDirectory)
				{
					linkedDirectory = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}
		#endregion

		#region LinkedDatabasePath

		/// <summary>
		/// Recomputed from the three parts on every read, with the result also stored in
		/// linkedDatabasePath. The whole composed path is trimmed once at the end, not each part
		/// separately.
		/// </summary>
		[IgnoreDataMember]
		public string LinkedDatabasePath
		{
			get { return linkedDatabasePath = GetLinkedPath().Trim(); }
		}

		private string linkedDatabasePath = string.Empty;

		/// <summary>
		/// Builds directory+database&gt;dataset from the raw fields. For directory "data", database
		/// "books" and dataset "main" the result is "data+books&gt;main". With directory "." or
		/// empty and no dataset it is just "books". Writer stores this string in slot 0.
		/// </summary>
		private string GetLinkedPath()
		{
			string linkedPath = linkedDatabase;
			if (linkedDirectory != string.Empty && linkedDirectory != ".")
				linkedPath = linkedDirectory + "+" + linkedDatabase;
			if (linkedDataset != string.Empty)
				linkedPath = linkedPath + ">" + linkedDataset;
			return linkedPath;
		}
		#endregion

		#region linked database

		private string linkedDatabase = string.Empty;

		/// <summary>
		/// Cleared through this setter when IsLinked turns false, which raises ObjectChanged once
		/// more. ValidateLinkage requires it to be non-blank for a linked field.
		/// </summary>
		[DataMember]
		public string LinkedDatabase
		{
			get 
			{ 
				return linkedDatabase.Trim(); 
			}
			set
			{
				if (value != linkedDatabase)
				{
					linkedDatabase = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}
		#endregion

		#region linkedDataset

		private string linkedDataset = string.Empty;

		[DataMember]
		public string LinkedDataset
		{
			get 
			{ 
				return linkedDataset.Trim(); 
			}
			set
			{
				if (value != linkedDataset)
				{
					linkedDataset = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}
		#endregion

		#region Link tag

		private string tag = string.Empty;

		/// <summary>
		/// A null value is ignored without any error. The two-character rule tests the untrimmed
		/// length, so " ab" (three characters) is rejected even though it trims to two, while an
		/// empty string is accepted. Only after that test is the value trimmed and stored.
		/// </summary>
		[DataMember]
		public string Tag
		{
			get { return tag; }
			set
			{
				if (value != null && (value != tag))
				{
					if (EnforceTwoCharacterTags && value.Length != 2 && value.Length != 0)
						throw new InvalidDataException();

					tag = value.Trim();

					// reset the field name completions to reflect the new tag in the database info search cache as well
					if (databaseInfo != null && databaseInfo.FieldInfoCollection != null)
						databaseInfo.FieldInfoCollection.Refresh();

					// Slot 2 holds the tag, hence a floor of 3, the same value the constructor
					// starts from.
					elementCount = Math.Max(elementCount, 3);

					OnObjectChanged();
				}
			}
		}

		#endregion

		#region link index tag

		private string linkIndexTag = string.Empty;

		/// <summary>
		/// Must be empty or exactly two characters while EnforceTwoCharacterTags is on. It is
		/// stored untrimmed but read trimmed. ValidateLinkage rejects a linked field whose link
		/// index tag is blank, and IsLinked=false clears it.
		/// </summary>
		[DataMember]
		public string LinkIndexTag
		{
			get { return linkIndexTag.Trim(); }
			set
			{
				if (value != linkIndexTag)
				{
					if (EnforceTwoCharacterTags && value.Length != 2 && value.Length != 0)
						throw new InvalidDataException();
					linkIndexTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 2);
				}
			}
		}
		#endregion

		#region mergeDestinationTagList

		[DataMember]
		public IMergeList MergeTagList
		{
			get { return mergeTagList; }
		}

		/// <summary>
		/// Appends a fresh MergeInfo to whichever list is passed (merge tags, write-back tags or
		/// merge list). It subscribes to the entry's PropertyChanged so that later edits to that
		/// entry also raise ObjectChanged on this field.
		/// </summary>
		public void AddMergeInfo(IMergeList mergeList)
        {
            var mi = new MergeInfo();
            mi.PropertyChanged += (s, e) => OnObjectChanged();
            mergeList.Add(mi);
            
            OnObjectChanged();
        }

        /// <summary>
        /// Unlike the other overload, this one adds no PropertyChanged subscription to the passed
        /// entry. Later edits to that entry therefore do not reach ObjectChanged through this
        /// class.
        /// </summary>
        public void AddMergeInfo(IMergeList mergeList, IMergeInfo mergeInfo)
		{
			mergeList.Add(mergeInfo);
			OnObjectChanged();
		}
        
		/// <summary>
		/// An index at or past Count is ignored and raises no change notification.
		/// </summary>
		public void DeleteMergeInfo(IMergeList mergeList, int index)
		{
			if (mergeList.Count > index)
			{
				mergeList.RemoveAt(index);
				OnObjectChanged();
			}
		}

		private IMergeList mergeTagList;
		private IMergeList writeBackTagList;
		#endregion

		#region linkStrictValidation

		/// <summary>
		/// Defaults to true. On disk the flag is inverted: Writer stores 0 for true and 1 for
		/// false, and Reader maps 0 back to true. A stream without this slot and a stream holding 0
		/// therefore both leave it true.
		/// </summary>
		private bool linkStrictValidation = true;

		[DataMember]
		public bool LinkStrictValidation
		{
			get { return linkStrictValidation; }
			set
			{
				if (linkStrictValidation != value)
				{
					linkStrictValidation = value;
					OnObjectChanged();
					// The flag lives in slot 4. Slot 3 is never read or written, so the floor
					// jumps from 3 to 5.
					elementCount = Math.Max(elementCount, 5);
				}
			}
		}
		#endregion

		#region linkRefTag
        
		private string linkRefTag = string.Empty;

		/// <summary>
		/// An empty value clears the tag without any checks. A non-empty value must be two
		/// characters when the rule is enforced, and for a field attached to a database, the field
		/// that GetByLinkRef returns for it must be null or a MergeKey. Otherwise
		/// DuplicateLinkRefException carries the clashing field. The length test runs on the
		/// untrimmed value, and the value is trimmed only when stored.
		/// </summary>
		[DataMember]
		public string LinkRefTag
		{
			get { return linkRefTag; }
			set
			{
				if (linkRefTag != value)
				{
					if (value != string.Empty)
					{
						if (EnforceTwoCharacterTags && value.Length != 2)
							throw new InvalidDataException();

					    if (DatabaseInfo != null)
					    {
					        IFieldInfo field = DatabaseInfo.FieldInfoCollection.GetByLinkRef(value);
					        if (field != null && field.Type != FieldTypeEnum.MergeKey)
					            throw new DuplicateLinkRefException(field);
					    }
					}

					linkRefTag = value.Trim();

					OnObjectChanged();
					// Slot 6. Slots 5 and 7 are skipped in both Reader and Writer, so the floors
					// run 5, 7, 9.
					elementCount = Math.Max(elementCount, 7);
				}
			}
		}
		#endregion

		#region writeBackTagList

		[DataMember]
		public IMergeList WriteBackTagList
		{
			get { return writeBackTagList; }
		}
		#endregion

		#region linkForcingAllowed

		/// <summary>
		/// Stored inverted like linkStrictValidation, so 0 on disk means true. Defaults to true.
		/// </summary>
		private bool linkForcingAllowed = true;

		[DataMember]
		public bool LinkForcingAllowed
		{
			get { return linkForcingAllowed; }
			set
			{
				if (linkForcingAllowed != value)
				{
					linkForcingAllowed = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 9);
				}
			}
		}
		#endregion

		#region preferredTag

		private string preferredTag = string.Empty;

		[DataMember]
		public string PreferredTag
		{
			get { return preferredTag.Trim(); }
			set
			{
				if (value != preferredTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					preferredTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 10);
				}
			}
		}

		/// <summary>
		/// Needs both a link and a non-blank preferred tag. Unlike the other ...SearchPossible
		/// properties it is recomputed on every read and does not consult internal links.
		/// </summary>
		public bool PreferredSearchPossible
		{
			get { return IsLinked && (!String.IsNullOrEmpty(preferredTag.Trim())); }
		}
		#endregion

		#region equivalentTag

        /// <summary>
        /// Filled on the first read of EquivalentSearchPossible and then kept. Nothing in this
        /// class clears it afterwards, and Clone copies whatever value it holds.
        /// </summary>
        bool? equivalentSearchPossible;
		private string equivalentTag = string.Empty;

		[DataMember]
		public string EquivalentTag
		{
			get { return equivalentTag.Trim(); }
			set
			{
				if (value != equivalentTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					equivalentTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 11);
				}
			}
		}

		/// <summary>
		/// False when the field has no DatabaseInfo at first read. Otherwise it is true either for
		/// a linked field with a non-blank equivalent tag, or when any internal link of type
		/// Equivalent names this field's Tag as its term tag. Example: an unlinked field "te"
		/// becomes searchable if the database has an Equivalent internal link with TermTag "te".
		/// </summary>
		public bool EquivalentSearchPossible
		{
			get
			{
			    if (!equivalentSearchPossible.HasValue)
			    {
			        equivalentSearchPossible = false;
			        if (DatabaseInfo != null)
			        {
			            equivalentSearchPossible = (IsLinked && !string.IsNullOrWhiteSpace(equivalentTag)) ||
			                                       DatabaseInfo.InternalLinkList.Any(internalLinkInfo => internalLinkInfo.LinkType == InternalLinkType.Equivalent && internalLinkInfo.TermTag == Tag);
			        }
			    }
                return equivalentSearchPossible.Value;
			}
		}

		#endregion

		#region narrowerTag

	    private bool? narrowerSearchPossible;
		private string narrowerTag = string.Empty;

		[DataMember]
		public string NarrowerTag
		{
			get
			{ 
				return narrowerTag.Trim();
			}
			set
			{
				if (value != narrowerTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					narrowerTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 12);
				}
			}
		}

		/// <summary>
		/// Same rule as EquivalentSearchPossible, applied to the narrower tag and to internal links
		/// of type Narrower. The answer is also cached after the first read.
		/// </summary>
		public bool NarrowerSearchPossible
		{
			get
			{
			    if (!narrowerSearchPossible.HasValue)
			    {
			        narrowerSearchPossible = false;
			        if (DatabaseInfo != null)
			        {
			            narrowerSearchPossible = (IsLinked && !string.IsNullOrWhiteSpace(narrowerTag)) ||
			                                     DatabaseInfo.InternalLinkList.Any(internalLinkInfo => internalLinkInfo.LinkType == InternalLinkType.Narrower && internalLinkInfo.TermTag == Tag);
			        }
			    }
			    return narrowerSearchPossible.Value;
			}
		}
		#endregion

		#region multiOccurrenceLink

		/// <summary>
		/// Slot 12, stored the usual way with 1 meaning true, unlike the inverted link flags in
		/// slots 4 and 8.
		/// </summary>
		private bool multiOccurrenceLink;

		[DataMember]
		public bool MultiOccurrenceLink
		{
			get { return multiOccurrenceLink; }
			set
			{
				if (multiOccurrenceLink != value)
				{
					multiOccurrenceLink = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, OldEnumerateFieldType);
				}
			}
		}
		#endregion

		#region linkScreen

		private string linkScreen = string.Empty;

		/// <summary>
		/// The screen names and the filter and command texts that follow share one pattern: stored
		/// as given, returned trimmed, and each in its own slot from 13 to 17, so their floors run
		/// from 14 to 18.
		/// </summary>
		[DataMember]
		public string LinkScreen
		{
			get { return linkScreen.Trim(); }
			set
			{
				if (linkScreen != value)
				{
					linkScreen = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 14);
				}
			}
		}
		#endregion

		#region zoomScreen

		private string zoomScreen = string.Empty;

		[DataMember]
		public string ZoomScreen
		{
			get { return zoomScreen.Trim(); }
			set
			{
				if (zoomScreen != value)
				{
					zoomScreen = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 15);
				}
			}
		}
		#endregion

		#region editScreen

		private string editScreen = string.Empty;

		[DataMember]
		public string EditScreen
		{
			get { return editScreen.Trim(); }
			set
			{
				if (editScreen != value)
				{
					editScreen = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 16);
				}
			}
		}
		#endregion

		#region filterAdapl

		private string filterAdapl = string.Empty;

		[DataMember]
		public string FilterAdapl
		{
			get { return filterAdapl.Trim(); }
			set
			{
				if (filterAdapl != value)
				{
					filterAdapl = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 17);
				}
			}
		}
		#endregion

		#region commandAdapl

		private string commandAdapl = string.Empty;

		[DataMember]
		public string CommandAdapl
		{
			get { return commandAdapl.Trim(); }
			set
			{
				if (commandAdapl != value)
				{
					commandAdapl = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 18);
				}
			}
		}
		#endregion

		#region invariantName

		/// <summary>
		/// Shares its storage with Name, namely entry 0 of the object text list. Unlike Name, this
		/// setter raises ObjectChanged and lifts elementCount to 19, because Writer stores entry 0
		/// in slot 18. The other languages go out later as separate name records.
		/// </summary>
		public string InvariantName
		{
			get { return pelnemexObjectTextList[0].Text.Trim(); }
			set
			{
				if (value != pelnemexObjectTextList[0].Text)
				{
					pelnemexObjectTextList[0].Text = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 19);
				}
			}
		}
		#endregion

		#region length

		private int length;

		/// <summary>
		/// Negative values are ignored without an error. The Type setter overwrites the backing
		/// field directly for its preset-length types, without going through this setter.
		/// </summary>
		[DataMember]
		public int Length
		{
			get { return length; }
			set
			{
				if (value >= 0 && value != length)
				{
					length = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 20);
				}
			}
		}
		#endregion

		#region IsFixedLength
		/// <summary>
		/// Lists exactly the types for which the Type setter assigns a preset length: Double,
		/// HexAddress, the four date and time kinds, Numeric, Simple and Unknown.
		/// </summary>
		public bool IsFixedLength
        {
            get { return (type == FieldTypeEnum.Double) || (type == FieldTypeEnum.DateGeneral) || (type == FieldTypeEnum.Time) || (type == FieldTypeEnum.Timer) || (type == FieldTypeEnum.TimeStamp) || (type == FieldTypeEnum.Numeric) || (type == FieldTypeEnum.Unknown) || (type == FieldTypeEnum.Simple) || (type == FieldTypeEnum.Double) || (type == FieldTypeEnum.HexAddress); }
        }

        #endregion

		#region type

		/// <summary>
		/// The change events keep their subscribers in [NonSerialized] fields behind custom
		/// add/remove accessors, so the handlers stay out of binary serialization. Clone sets each
		/// of these fields to null.
		/// </summary>
		[NonSerialized]
		private EventHandler typeChanged;

		public event EventHandler TypeChanged
		{
			add { typeChanged += value; }
			remove { typeChanged -= value; }
		}

		/// <summary>
		/// A new field starts as VirtualLinked. Reader replaces this when slot 20 is present.
		/// </summary>
		private FieldTypeEnum type = FieldTypeEnum.VirtualLinked;

		[DataMember]
		public FieldTypeEnum Type
		{
			get { return type; }
			set
			{
				if (value != type)
				{
					type = value;

					// Preset lengths by type: Double 1, HexAddress 8, the date and time kinds 10,
					// Numeric 11, Simple 12, Unknown 17. Any other type keeps the current length.
					// The backing field is written directly, so Length's own notification does not
					// run, and the floor of 21 set below already covers the length slot 19.
					switch (type)
					{
						case FieldTypeEnum.Double:
							length = 1;
							break;
						case FieldTypeEnum.HexAddress:
							length = 8;
							break;
						case FieldTypeEnum.TimeStamp:
						case FieldTypeEnum.Time:
						case FieldTypeEnum.Timer:
						case FieldTypeEnum.DateGeneral:
							length = 10;
							break;
						case FieldTypeEnum.Numeric:
							length = 11;
							break;
						case FieldTypeEnum.Simple:
							length = 12;
							break;
						case FieldTypeEnum.Unknown:
							length = 17;
							break;
					}

					// TypeChanged fires after the length has been adjusted but before
					// ObjectChanged, so its handlers already see the new preset length.
					if (typeChanged != null)
						typeChanged(this, new EventArgs());

					OnObjectChanged();
					elementCount = Math.Max(elementCount, 21);
				}
			}
		}
		#endregion

		#region isLinked

		private bool isLinked;

		[NonSerialized]
		private EventHandler isLinkedChanged;

		public event EventHandler IsLinkedChanged
		{
			add { isLinkedChanged += value; }
			remove { isLinkedChanged -= value; }
		}

		/// <summary>
		/// Slot 21, written as 1 for linked. IsLinkedChanged fires before any clearing, so its
		/// handlers still see the old link settings.
		/// </summary>
		[DataMember]
		public bool IsLinked
		{
			get { return isLinked; }
			set
			{
				if (value != isLinked)
				{
					isLinked = value;

					if (isLinkedChanged != null)
						isLinkedChanged(this, new EventArgs());

					OnObjectChanged();
					elementCount = Math.Max(elementCount, 22);

					// Turning the link off empties the three link path parts, the link index tag
					// and the reverse tag through their setters, each raising ObjectChanged again.
					// Turning it on changes nothing else.
					if (isLinked == false)
					{
						LinkedDatabase = "";
						LinkedDataset = "";
						LinkedDirectory = "";
						LinkIndexTag = "";
						LinkReverseTag = "";
					}
				}
			}
		}
        #endregion

        #region isLinkRef
        /// <summary>
        /// Computed on the first read of IsLinkRef and then kept: true when the tag is non-blank
        /// and some field in the database uses it as its link reference tag. A field read before it
        /// has a database stays false.
        /// </summary>
        bool? isLinkRef = null;

	    public bool IsLinkRef
	    {
	        get
	        {
	            if (!isLinkRef.HasValue)
	                isLinkRef = !String.IsNullOrWhiteSpace(tag) && DatabaseInfo != null && DatabaseInfo.FieldInfoCollection.GetByLinkRef(tag) != null;
	            return isLinkRef.Value;
	        }	        
	    }
        #endregion

        #region IsDate
        /// <summary>
        /// Covers the same four kinds that the Type setter gives a preset length of 10.
        /// </summary>
        public bool IsDate
        {
            get { return type == FieldTypeEnum.DateGeneral ||
                          type == FieldTypeEnum.Time ||
                          type == FieldTypeEnum.Timer ||
                          type == FieldTypeEnum.TimeStamp; }
        }
        #endregion

		#region forceInDatasetTag

		private string forceInDatasetTag = string.Empty;

		[DataMember]
		public string ForceInDatasetTag
		{
			get { return forceInDatasetTag.Trim(); }
			set
			{
				if (forceInDatasetTag != value)
				{
					forceInDatasetTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 23);
				}
			}
		}
		#endregion

		#region searchScreen

		private string searchScreen = string.Empty;

		[DataMember]
		public string SearchScreen
		{
			get { return searchScreen.Trim(); }
			set
			{
				if (searchScreen != value)
				{
					searchScreen = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 24);
				}
			}
		}
		#endregion

		#region linkReverseTag

		private string linkReverseTag = string.Empty;

		/// <summary>
		/// The two-character test runs on the untrimmed value, then the value is stored trimmed.
		/// IsLinked=false clears it through this setter, although Reader keeps it for an unlinked
		/// field.
		/// </summary>
		[DataMember]
		public string LinkReverseTag
		{
			get { return linkReverseTag.Trim(); }
			set
			{
				if (value != linkReverseTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					linkReverseTag = value.Trim();
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 25);
				}
			}
		}
		#endregion

		#region enumerationValueList

		/// <summary>
		/// Can be replaced through the setter without any notification. Writer casts each entry to
		/// EnumerationValueInfo, so every entry must be of that class.
		/// </summary>
		private IEnumerationValueCollection enumerationValueList = new EnumerationValueCollection();

		[DataMember]
		public IEnumerationValueCollection EnumerationValueList
		{
			get { return enumerationValueList; }
			set { enumerationValueList = value; }
		}

		/// <summary>
		/// Adds no duplicate check. FindEnumerationValue and DeleteEnumerationValueByName both act
		/// on the first entry with a matching neutral value.
		/// </summary>
		public void AddEnumerationValue(EnumerationValueInfo enumValue)
		{
			enumerationValueList.Add(enumValue);
			OnObjectChanged();
		}

		public void DeleteEnumerationValue(int index)
		{
			if (enumerationValueList.Count > index)
			{
				enumerationValueList.RemoveAt(index);
				OnObjectChanged();
			}
		}

		/// <summary>
		/// Removes only the first entry whose neutral value matches exactly (ordinal,
		/// case-sensitive ==) and raises ObjectChanged through DeleteEnumerationValue. No match
		/// leaves the list untouched and silent.
		/// </summary>
		public void DeleteEnumerationValueByName(string value)
		{
			if (enumerationValueList != null)
			{
				var index = enumerationValueList.ToList().FindIndex(enumValue => enumValue.NeutralValue == value);

				if (index >= 0)
				{
					DeleteEnumerationValue(index);
				}
			}
		}

		/// <summary>
		/// Returns null when no entry has the given neutral value.
		/// </summary>
		public IEnumerationValueInfo FindEnumerationValue(string value)
		{
			return enumerationValueList.Where(enumValue => enumValue.NeutralValue == value).FirstOrDefault();
		}
		#endregion

		#region broaderTag

		private string broaderTag = string.Empty;

		[DataMember]
		public string BroaderTag
		{
			get { return broaderTag.Trim(); }
			set
			{
				if (value != broaderTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					broaderTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 28);
				}
			}
		}

		private bool? broaderSearchPossible;

		/// <summary>
		/// Cached on the first read like the other search flags. It is true for a linked field with
		/// a non-blank broader tag, or when an internal link of type Narrower has this field's Tag
		/// as its term tag. Without a database at first read it stays false.
		/// </summary>
		public bool BroaderSearchPossible
		{
			get
			{
				if (!broaderSearchPossible.HasValue)
				{
					broaderSearchPossible = false;

					if (DatabaseInfo != null)
					{
						broaderSearchPossible = (IsLinked && !string.IsNullOrWhiteSpace(broaderTag)) ||
												DatabaseInfo.InternalLinkList.Any(
													internalLinkInfo => internalLinkInfo.LinkType == InternalLinkType.Narrower && internalLinkInfo.TermTag == Tag);
					}
				}
				return broaderSearchPossible.Value;
			}
		}
		#endregion

		#region isEnumeration

		[NonSerialized]
		private EventHandler isEnumerationChanged;
		private bool isEnumeration;

		public event EventHandler IsEnumerationChanged
		{
			add { isEnumerationChanged += value; }
			remove { isEnumerationChanged -= value; }
		}

		/// <summary>
		/// Slot 28, written as 1 for true. IsEnumerationChanged fires before any type change.
		/// </summary>
		[DataMember]
		public bool IsEnumeration
		{
			get { return isEnumeration; }
			set
			{
				if (value != isEnumeration)
				{
					isEnumeration = value;

					if (isEnumerationChanged != null)
						isEnumerationChanged(this, new EventArgs());

                    // Setting the flag to true routes type code 13 through the Type setter, so
                    // TypeChanged and any preset length for that type follow. Setting it to false
                    // leaves Type as it is.
                    if (value)
                        Type = (FieldTypeEnum)OldEnumerateFieldType;

					OnObjectChanged();
					elementCount = Math.Max(elementCount, 29);
				}
			}
		}
        #endregion

        #region linkDomainName

		private string linkDomainName = string.Empty;

		[DataMember]
		public string LinkDomainName
		{
			get { return linkDomainName.Trim(); }
			set
			{
				if (value != linkDomainName)
				{
					linkDomainName = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 31);
				}
			}
		}
		#endregion

		#region z3950UseAttribute

		private int z3950UseAttribute;

		[DataMember]
		public int Z3950UseAttribute
		{
			get { return z3950UseAttribute; }
			set
			{
				if (value != z3950UseAttribute)
				{
					z3950UseAttribute = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 32);
				}
			}
		}
		#endregion

		#region z3950Grs1TagPath

		private string z3950Grs1TagPath = string.Empty;

		[DataMember]
		public string Z3950Grs1TagPath
		{
			get { return z3950Grs1TagPath.Trim(); }
			set
			{
				if (value != z3950Grs1TagPath)
				{
					z3950Grs1TagPath = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 33);
				}
			}
		}

		#endregion

		#region marcTag

		private string marcTag = string.Empty;

		[DataMember]
		public string MarcTag
		{
			get { return marcTag.Trim(); }
			set
			{
				if (value != marcTag)
				{
					marcTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 34);
				}
			}
		}
		#endregion

		#region sGmlTag

		private string sGmlTag = string.Empty;

		[DataMember]
		public string SgmlTag
		{
			get { return sGmlTag.Trim(); }
			set
			{
				if (value != sGmlTag)
				{
					sGmlTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 35);
				}
			}
		}
		#endregion

		#region z3950TagSet

		private int z3950TagSet;

		[DataMember]
		public int Z3950TagSet
		{
			get { return z3950TagSet; }
			set
			{
				if (value != z3950TagSet)
				{
					z3950TagSet = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 36);
				}
			}
		}
		#endregion

		#region linkDomainTag

		private string linkDomainTag = string.Empty;

		[DataMember]
		public string LinkDomainTag
		{
			get { return linkDomainTag.Trim(); }
			set
			{
				if (value != linkDomainTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					linkDomainTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 37);
				}
			}
		}
		#endregion

		#region defaultValueType

		[NonSerialized]
		private EventHandler defaultTypeChanged;

		public event EventHandler DefaultTypeChanged
		{
			add { defaultTypeChanged += value; }
			remove { defaultTypeChanged -= value; }
		}

		private DefaultType defaultValueType = DefaultType.None;

		[DataMember]
		public DefaultType DefaultType
		{
			get { return defaultValueType; }
			set
			{
				if (value != defaultValueType)
				{
					defaultValueType = value;

					if (defaultTypeChanged != null)
						defaultTypeChanged(this, new EventArgs());

					OnObjectChanged();
					elementCount = Math.Max(elementCount, 38);
				}
			}
		}
		#endregion

		#region defaults

		/// <summary>
		/// defaultsCount is the position of the next language slot that AddDefaultsText fills. It
		/// only ever grows.
		/// </summary>
		private readonly LanguageTextCollection defaultsList = new LanguageTextCollection();
		private int defaultsCount;

		/// <summary>
		/// Fills the language slots in order, one per call, and ignores further calls once every
		/// slot is filled. It raises no ObjectChanged. With three languages, the fourth call does
		/// nothing.
		/// </summary>
		public void AddDefaultsText(string text)
		{
			if (defaultsCount >= defaultsList.Count)
				return;

			defaultsList[defaultsCount++].Text = text;
		}

		public ILanguageTextCollection DefaultsList
		{
			get { return defaultsList; }
		}

		/// <summary>
		/// A language beyond the list gives an empty string rather than an exception, and the
		/// stored text comes back trimmed.
		/// </summary>
		public string GetDefaultValueText(LanguageType language)
		{
			if (defaultsList.Count > (int)language)
				return defaultsList[(int)language].Text.Trim();
			else
				return string.Empty;
		}

        /// <summary>
        /// Maps the culture to a LanguageType through PelnemexLanguage, then uses the LanguageType
        /// overload.
        /// </summary>
        public string GetDefaultValueText(System.Globalization.CultureInfo cultureInfo)
        {
            var pelnemexLanguage = new PelnemexLanguage(cultureInfo);
            return GetDefaultValueText(pelnemexLanguage.Language);
        }

		/// <summary>
		/// Indexes directly by (int)language, without the range check that the getter has. It
		/// notifies only on an actual change and leaves elementCount alone, because defaults are
		/// written as separate records after the fixed slots.
		/// </summary>
		public void SetDefaultValueText(LanguageType language, string text)
		{
			if (defaultsList[(int)language].Text != text)
			{
				defaultsList[(int)language].Text = text;
				OnObjectChanged();
			}
        }

        public void SetDefaultValueText(System.Globalization.CultureInfo cultureInfo, string text)
        {
            var pelnemexLanguage = new PelnemexLanguage(cultureInfo);
            SetDefaultValueText(pelnemexLanguage.Language, text);
        }

		/// <summary>
		/// With skipEmpty set, blank or whitespace-only text leaves the stored default unchanged.
		/// Otherwise it behaves like the two-argument overload.
		/// </summary>
		public void SetDefaultValueText(LanguageType language, string text, bool skipEmpty)
		{
			if (!skipEmpty || (text.Trim() != string.Empty))
				SetDefaultValueText(language, text);
		}
		#endregion

		#region mergeListList

		/// <summary>
		/// Entries are written as merge-list records. CheckMergedList on other fields scans this
		/// list to find which linked field feeds them.
		/// </summary>
		private IMergeList mergeListList;

		[DataMember]
		public IMergeList MergeListList
		{
			get { return mergeListList; }
			set { mergeListList = value; }
		}
		#endregion

		#region enumerationType

		[NonSerialized]
		private EventHandler enumerationTypeChanged;

		public event EventHandler EnumerationTypeChanged
		{
			add { enumerationTypeChanged += value; }
			remove { enumerationTypeChanged -= value; }
		}

		/// <summary>
		/// The getter reports a stored 0 as Static. The setter compares against the raw field, so
		/// setting Static on a field that still holds 0 counts as a change unless Static itself is
		/// 0.
		/// </summary>
		private EnumerationType enumerationType;

		[DataMember]
		public EnumerationType EnumerationType
		{
			get
			{
				return ((enumerationType == 0) ? EnumerationType.Static : enumerationType);
			}
			set
			{
				if (value != enumerationType)
				{
					enumerationType = value;

					if (enumerationTypeChanged != null)
						enumerationTypeChanged(this, new EventArgs());

					OnObjectChanged();
					elementCount = Math.Max(elementCount, 41);
				}
			}
		}
		#endregion

		#region enumerationSourceTag

		private string enumerationSourceTag = string.Empty;

		[DataMember]
		public string EnumerationSourceTag
		{
			get { return enumerationSourceTag.Trim(); }
			set
			{
				if (value != enumerationSourceTag)
				{
					enumerationSourceTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 42);
				}
			}
		}
		#endregion

		#region methodArray

		/// <summary>
		/// Follows the same sequential fill as the defaults: methodTextCount is the next slot that
		/// AddMethodText fills.
		/// </summary>
		private readonly LanguageTextCollection methodTextList = new LanguageTextCollection();
		private int methodTextCount = 0;

		public void AddMethodText(string text)
		{
			if (methodTextCount >= methodTextList.Count)
				return;

			methodTextList[methodTextCount++].Text = text;
		}

		[DataMember]
		public LanguageTextCollection MethodTextList
		{
			get { return methodTextList; }
		}

		public void SetMethodText(LanguageType language, string text)
		{
			if (methodTextList[(int)language].Text != text)
			{
				methodTextList[(int)language].Text = text;
				OnObjectChanged();
			}
		}

		/// <summary>
		/// Returns the text untrimmed and has no range check, unlike GetDefaultValueText. The same
		/// holds for GetScreenLabelText.
		/// </summary>
		public string GetMethodText(LanguageType language)
		{
			return methodTextList[(int)language].Text;
		}
		#endregion

		#region screenLabelArray

		private readonly LanguageTextCollection screenLabelTextList = new LanguageTextCollection();
		private int screenLabelTextCount;

		public void AddScreenLabelText(string text)
		{
			if (screenLabelTextCount >= screenLabelTextList.Count)
				return;

			screenLabelTextList[screenLabelTextCount++].Text = text;
		}

		[DataMember]
		public ILanguageTextCollection ScreenLabelTextList
		{
			get { return screenLabelTextList; }
		}

		public void SetScreenLabelText(LanguageType language, string text)
		{
			if (screenLabelTextList[(int)language].Text != text)
			{
				screenLabelTextList[(int)language].Text = text;
				OnObjectChanged();
			}
		}

		public string GetScreenLabelText(LanguageType language)
		{
			return screenLabelTextList[(int)language].Text;
		}
		#endregion

		#region parentGroup

		private string groupName = string.Empty;

		/// <summary>
		/// Stored trimmed, slot 45, floor 46. ParentGroup keeps it in step with the parent's Name,
		/// but setting GroupName alone does not attach the field to any group object.
		/// ValidateGroupName checks it for forbidden characters.
		/// </summary>
		[DataMember]
		public string GroupName
		{
			get { return groupName.Trim(); }
			set
			{
				if (value != groupName)
				{
					groupName = value.Trim();
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 46);
				}
			}
		}
		#endregion

        #region ParentGroup

        private IFieldInfo parentGroup;        

        /// <summary>
        /// Detaches from the current parent first. It then requires the new parent to be a Group
        /// (otherwise it throws InvalidDataException) and registers this field in that parent's
        /// SubFields. Both parents are cast to FieldInfo, so they must be of that class. Setting
        /// null only detaches and clears GroupName. GroupName is assigned only when it differs, so
        /// its notification fires only then.
        /// </summary>
        public IFieldInfo ParentGroup
        {
            get { return parentGroup; }
            set
            {
                if (parentGroup != null)
                    ((FieldInfo)parentGroup).RemoveSubField(this);

                // set the new parent group name to be consistent with older code
                string groupname = string.Empty;
                if (value != null)
                {
                    if (value.Type != FieldTypeEnum.Group)
                        throw new InvalidDataException();

                    ((FieldInfo)value).AddSubField(this);
                    groupname = value.Name;
                }

                parentGroup = value;

                if (groupname != groupName)
                    GroupName = groupname;
            }
        }

        private List<IFieldInfo> subFields;

        /// <summary>
        /// An empty sequence until AddSubField or RemoveSubField creates the list. Writer does not
        /// emit subfields.
        /// </summary>
        public IEnumerable<IFieldInfo> SubFields
        {
            get { return subFields ?? Enumerable.Empty<IFieldInfo>(); }
        }

        /// <summary>
        /// Creates the list on demand, as AddSubField does. Removing a field that is not present
        /// does nothing.
        /// </summary>
        internal void RemoveSubField(IFieldInfo subField)
        {
            if (subFields == null)
                subFields = new List<IFieldInfo>();
            subFields.Remove(subField);
        }

        /// <summary>
        /// Adds no duplicate check. Setting the same parent twice still leaves one entry, because
        /// ParentGroup removes before it adds.
        /// </summary>
        internal void AddSubField(IFieldInfo subField)
        {
            if (subFields == null)
                subFields = new List<IFieldInfo>();
            
            subFields.Add(subField);
        }

        #endregion

		#region semanticFactorTag

		private string semanticFactorTag = string.Empty;

		[DataMember]
		public string SemanticFactorTag
		{
			get { return semanticFactorTag.Trim(); }
			set
			{
				if (value != semanticFactorTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					semanticFactorTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 50);
				}
			}
		}
		#endregion

		#region languageTagList

		private ILanguageTagCollection languageTagList = new LanguageTagCollection();

		[DataMember]
		public ILanguageTagCollection LanguageTagList
		{
			get { return languageTagList; }
			set { languageTagList = value; }
		}

		/// <summary>
		/// A null tag throws. If the list is no longer than the language index, blank
		/// LanguageTagInfo entries pad it and the new entry is appended at that index. For example,
		/// with Count 1 and language 3, blanks go to positions 1 and 2 and the tag to position 3.
		/// An existing entry is updated only when its tag differs, and a null entry at that
		/// position is left alone. elementCount is not touched, because language tags are written
		/// as their own records.
		/// </summary>
		public void SetLanguageTag(LanguageType language, string tag)
		{
			if (tag == null)
				throw new NullReferenceException();

			if (languageTagList.Count <= (int)language)
			{
				while (languageTagList.Count < (int)language)
					languageTagList.Add(new LanguageTagInfo());

				var info = new LanguageTagInfo();
				info.Tag = tag;
				languageTagList.Add(info);

				OnObjectChanged();
			}
			else if (languageTagList.Count > (int)language)
			{
				var info = languageTagList[(int)language];
				if (info != null && info.Tag != tag)
				{
					info.Tag = tag;
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region autoNumberStartString

		/// <summary>
		/// The prefix that AutomaticNumber places before the counter. It is stored and returned
		/// untrimmed.
		/// </summary>
		private string autoNumberStartString = string.Empty;

		[DataMember]
		public string AutoNumberStartString
		{
			get { return autoNumberStartString; }
			set
			{
				if (value != autoNumberStartString)
				{
					autoNumberStartString = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 53);
				}
			}
		}
		#endregion

		#region autoNumberStartValue

		/// <summary>
		/// The start value and the increment both default to 1. On disk each one has a 16-bit slot
		/// (53 and 54) and a 32-bit slot (63 and 64). Writer puts 0 in the 16-bit slots and the
		/// real values in the 32-bit slots.
		/// </summary>
		private int autoNumberStartValue = 1;

		[DataMember]
		public int AutoNumberStartValue
		{
			get { return autoNumberStartValue; }
			set
			{
				if (value != autoNumberStartValue)
				{
					autoNumberStartValue = value;
					OnObjectChanged();
					// The floor targets the 32-bit slot 63, not the 16-bit slot 53, so setting a
					// start value also pulls every slot up to 63 into the layout.
					elementCount = Math.Max(elementCount, 64);
				}
			}
		}
		#endregion

		#region autoNumberIncrement

		private int autoNumberIncrement = 1;

		[DataMember]
		public int AutoNumberIncrement
		{
			get { return autoNumberIncrement; }
			set
			{
				if (value != autoNumberIncrement)
				{
					autoNumberIncrement = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 65);
				}
			}
		}
		#endregion

		#region autoNumberEndString

		private string autoNumberEndString = string.Empty;

		[DataMember]
		public string AutoNumberEndString
		{
			get { return autoNumberEndString; }
			set
			{
				if (value != autoNumberEndString)
				{
					autoNumberEndString = value;
					OnObjectChanged();
					// The end string sits in slot 55, so its floor is 56, lower than the floors of
					// the start value and increment declared above it.
					elementCount = Math.Max(elementCount, 56);
				}
			}
		}
		#endregion

		#region autoNumberFormatString

		private string autoNumberFormatString = string.Empty;

		[DataMember]
		public string AutoNumberFormatString
		{
			get { return autoNumberFormatString; }
			set
			{
				if (value != autoNumberFormatString)
				{
					autoNumberFormatString = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 57);
				}
			}
		}
        #endregion

        #region autoNumberCalculateMoment

        [NonSerialized]
        private EventHandler<AutoNumberChangeEventArgs> autoNumberFieldChanged;
        
        public event EventHandler<AutoNumberChangeEventArgs> AutoNumberFieldChanged
        {
            add { autoNumberFieldChanged += value; }
            remove { autoNumberFieldChanged -= value; }
        }

		private AutomaticNumberAssignmentMomentType autoNumberCalculateMoment;

		/// <summary>
		/// The event carries both the old and the new moment and fires before ObjectChanged. The
		/// StorageType setter writes the backing field directly, so a moment change made that way
		/// raises neither this event nor this floor.
		/// </summary>
		[DataMember]
		public AutomaticNumberAssignmentMomentType AutoNumberCalculateMoment
		{
			get { return autoNumberCalculateMoment; }
			set
			{
				if (value != autoNumberCalculateMoment)
				{
                    var previousValue = autoNumberCalculateMoment;
					autoNumberCalculateMoment = value;

                    if (autoNumberFieldChanged != null)
                        autoNumberFieldChanged(this, new AutoNumberChangeEventArgs(previousValue, value));
                        
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 58);
				}
			}
		}

		/// <summary>
		/// OnCreation, OnCheckIn and External count as automatic. Manual and any other value do
		/// not.
		/// </summary>
		public bool IsAutoNumberField
		{
			get
			{
				return ((autoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.OnCreation) ||
						(autoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.OnCheckIn) ||
						(autoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.External));
			}
		}
		#endregion

		#region autoNumberAssignment

		private AutomaticNumberAssignmentType autoNumberAssignment;

		[DataMember]
		public AutomaticNumberAssignmentType AutoNumberAssignment
		{
			get { return autoNumberAssignment; }
			set
			{
				if (value != autoNumberAssignment)
				{
					autoNumberAssignment = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 59);
				}
			}
		}
		#endregion

		#region repeated

		/// <summary>
		/// Defaults to true. On disk it is inverted like the link flags, so 0 means repeated.
		/// </summary>
		private bool repeated = true;

		[DataMember]
		public bool Repeated
		{
			get
			{ 
				return repeated;
			}
			set
			{
				if (value != repeated)
				{
					OnObjectChanged();
					repeated = value;
					elementCount = Math.Max(elementCount, 60);
				}
			}
		}
		#endregion

		#region exchangeable

		/// <summary>
		/// Kept as an enum because Reader loads the raw short into it. Only ExchangeableType.Yes
		/// reads as true, and any other stored number reads as false.
		/// </summary>
		private ExchangeableType exchangeable = ExchangeableType.Yes;

		[DataMember]
		public bool Exchangeable
		{
			get { return exchangeable == ExchangeableType.Yes; }
			set
			{
				ExchangeableType exch = value ? ExchangeableType.Yes : ExchangeableType.No;
				if (exch != exchangeable)
				{
					exchangeable = exch;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 61);
				}
			}
		}
		#endregion
	
		#region sortOrder

		private SortOrderType sortOrder = SortOrderType.Ascending;

		[DataMember]
		public SortOrderType SortOrder
		{
			get { return sortOrder; }
			set
			{
				if (value != sortOrder)
				{
					sortOrder = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 62);
				}
			}
		}
		#endregion

		#region EnumerationSortOrder

		private EnumerationSortOrderType enumerationSortOrder;

		[DataMember]
		public EnumerationSortOrderType EnumerationSortOrder
		{
			get { return enumerationSortOrder; }
			set
			{
				if (value != enumerationSortOrder)
				{
					enumerationSortOrder = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 63);
				}
			}
		}
		#endregion

		#region Enumeration methods

		/// <summary>
		/// Pads the list with empty values up to the index, then sets the neutral value. For
		/// example, an empty list and index 2 give three entries with only the last one filled. No
		/// ObjectChanged is raised.
		/// </summary>
		public void SetEnumerationNeutralValue(int index, string neutralValue)
		{
			while (enumerationValueList.Count <= index)
				enumerationValueList.Add(new EnumerationValueInfo());

			enumerationValueList[index].NeutralValue = neutralValue;
		}

		/// <summary>
		/// A negative or too large index gives an empty string instead of an exception.
		/// </summary>
		public string GetEnumerationLanguageValue(int index, LanguageType language)
		{
			var enumerationValueInfo = (index < 0 || enumerationValueList.Count <= index) ? null : enumerationValueList[index];
			if (enumerationValueInfo != null)
				return enumerationValueInfo.GetLanguageValue(language);
			else
				return string.Empty;
		}

        public string GetEnumerationLanguageValue(int index, System.Globalization.CultureInfo cultureInfo)
        {
            LanguageType language = LanguageType.English;
            var pelnemexLanguage = new PelnemexLanguage(cultureInfo);
            if (pelnemexLanguage != null)
                language = pelnemexLanguage.Language;
            return GetEnumerationLanguageValue(index, language);
        }

		/// <summary>
		/// Pads the list the same way as SetEnumerationNeutralValue. How the text is stored per
		/// language is left to EnumerationValueInfo. No notification is raised.
		/// </summary>
		public void SetEnumerationLanguageValue(int index, LanguageType languageType, string languageValue)
		{
			while (enumerationValueList.Count <= index)
				enumerationValueList.Add(new EnumerationValueInfo());

			enumerationValueList[index].SetLanguageValue(languageType, languageValue);
		}
		#endregion

		#region formatString

		private string formatString = string.Empty;

		[DataMember]
		public string FormatString
		{
			get { return formatString; }
			set
			{
				if (value != formatString)
				{
					formatString = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 67);
				}
			}
		}
		#endregion

		#region storageType

		[NonSerialized]
		private EventHandler storageTypeChanged;

		public event EventHandler StorageTypeChanged
		{
			add { storageTypeChanged += value; }
			remove { storageTypeChanged -= value; }
		}

		private StorageType storageType;

		[DataMember]
		public StorageType StorageType
		{
			get { return storageType; }
			set
			{
				// Any storage type other than Internal forces the auto-number moment to External,
				// and Internal forces Manual. The backing field is written directly, so
				// AutoNumberFieldChanged is not raised. The moment's slot 57 is still covered by
				// this setter's floor of 68.
				if (value != storageType)
				{
					storageType = value;

					if (storageType != StorageType.Internal)
						autoNumberCalculateMoment = AutomaticNumberAssignmentMomentType.External;
					else
						autoNumberCalculateMoment = AutomaticNumberAssignmentMomentType.Manual;

					if (storageTypeChanged != null)
						storageTypeChanged(this, new EventArgs());

					OnObjectChanged();
					elementCount = Math.Max(elementCount, 68);
				}
			}
		}
		#endregion

		#region multiLingual

		private bool isMultiLingual;

		[DataMember]
		public bool IsMultiLingual
		{
			get { return isMultiLingual; }
			set
			{
				if (value != isMultiLingual)
				{
					isMultiLingual = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 69);
				}
			}
		}
        #endregion

        #region doNotShowInList

        private bool doNotShowInList;

        [DataMember]
        public bool DoNotShowInList
        {
            get { return doNotShowInList; }
            set
            {
                if (value != doNotShowInList)
                {
                    doNotShowInList = value;
                    OnObjectChanged();
                    elementCount = Math.Max(elementCount, 70);
                }
            }
        }
        #endregion

        #region presentationFormat

        /// <summary>
        /// Slot 70, written and read as a 32-bit int, unlike the 16-bit enums and flags around it.
        /// </summary>
        private int presentationFormat;

        [DataMember]
        public int PresentationFormat
        {
            get { return presentationFormat; }
            set
            {
                if (value != presentationFormat)
                {
                    presentationFormat = value;
                    OnObjectChanged();
                    elementCount = Math.Max(elementCount, 71);
                }
            }
        }
        #endregion

		#region retrievalPath

		private string retrievalPath = string.Empty;

		[DataMember]
		public string RetrievalPath
		{
			get { return retrievalPath; }
			set
			{
				if (value != retrievalPath)
				{
					retrievalPath = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 72);
				}
			}
		}
        #endregion

        #region thumbnailRetrievalPath

        private string thumbnailRetrievalPath = string.Empty;

        [DataMember]
        public string ThumbnailRetrievalPath
        {
            get { return thumbnailRetrievalPath; }
            set
            {
                if (value != thumbnailRetrievalPath)
                {
                    thumbnailRetrievalPath = value;
                    OnObjectChanged();
                    elementCount = Math.Max(elementCount, 73);
                }
            }
        }
        #endregion

		#region rangeStartTag

		private string rangeStartTag = string.Empty;

		[DataMember]
		public string RangeStartTag
		{
			get
			{
				return rangeStartTag.Trim();
			}
			set
			{
				if (value != rangeStartTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					rangeStartTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 74);
				}
			}
		}
		#endregion

		#region rangeEndTag

		private string rangeEndTag = string.Empty;

		[DataMember]
		public string RangeEndTag
		{
			get { return rangeEndTag.Trim(); }
			set
			{
				if (value != rangeEndTag)
				{
					if (EnforceTwoCharacterTags && (value.Length != 0 && value.Length != 2))
						throw new InvalidDataException();
					rangeEndTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 75);
				}
			}
		}
		#endregion

		#region excludeFromFullTextIndex

		private bool excludeFromFullTextIndex;

		[DataMember]
		public bool ExcludeFromFullTextIndex
		{
			get { return excludeFromFullTextIndex; }
			set
			{
				if (value != excludeFromFullTextIndex)
				{
					excludeFromFullTextIndex = value;
					elementCount = Math.Max(elementCount, 76);
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region externalSourceList

		private readonly IExternalSourceCollection externalSourceList = new ExternalSourceCollection();

		[DataMember]
		public IExternalSourceCollection ExternalSourceList
		{
			get { return externalSourceList; }
		}
		#endregion

		#region recordTypeRoles

		private IAccessInfoList recordTypeRoles = new AccessInfoList();

		[DataMember]
		public IAccessInfoList RecordTypeRoles
		{
			get { return recordTypeRoles; }
			set { recordTypeRoles = value; }
		}

		/// <summary>
		/// Adds an entry for a record type that has none, or updates the first existing entry when
		/// its rights differ. Identical rights raise no change.
		/// </summary>
		public void SetRecordType(string recordType, AccessType rights)
		{
			var info = RecordTypeRoles.FirstOrDefault(x => x.Role == recordType);
			if (info == null)
			{
				RecordTypeRoles.Add(new AccessInfo(recordType, rights));
				OnObjectChanged();
			}
			else
			{
				if (info.Rights != rights)
				{
					info.Rights = rights;
					OnObjectChanged();
				}
			}
		}

		#endregion
        
		#region linkedDatabaseInfo

		/// <summary>
		/// Cached after the first load through LinkedDatabaseInfo. Clone sets it to null.
		/// </summary>
		private IPelnemexDatabaseInfo linkedDatabaseInfo;

		[IgnoreDataMember]
		public IPelnemexDatabaseInfo LinkedDatabaseInfo
		{
			// Returns null unless the field is linked with a non-empty composed path. The load
			// goes through the owning database, and any failure is rethrown wrapped with the
			// field's tag and name. Without an owning database nothing is loaded, and the cached
			// value (null for a new field) is returned.
			get
			{
				if (IsLinked && !string.IsNullOrEmpty(LinkedDatabasePath))
				{
					if (linkedDatabaseInfo == null && databaseInfo != null)
					{
						try
						{
							linkedDatabaseInfo = databaseInfo.GetLinkedDatabaseInfo(LinkedDatabasePath);
						}
						catch (Exception exception)
						{
							throw new Exception(string.Format("Error reading linked database info for linked field '{0}', ({1})\n{2} ", tag, Name, exception.Message), exception);
						}
					}
					return linkedDatabaseInfo;
				}
				return null;
			}
		}

		#endregion

		#region context tag

		private string contextTag = string.Empty;

		[DataMember]
		public string ContextTag
		{
			get { return contextTag.Trim(); }
			set
			{
				if (value != contextTag)
				{
					contextTag = value;
					elementCount = Math.Max(elementCount, 78);
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region do not use link screen

		private bool doNotUseLinkScreen;

		[DataMember]
		public bool DoNotUseLinkScreen
		{
			get { return doNotUseLinkScreen; }
			set
			{
				if (value != doNotUseLinkScreen)
				{
					doNotUseLinkScreen = value;
					elementCount = Math.Max(elementCount, 79);
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region externalSource methods

		public void AddExternalSource(IExternalSourceInfo externalSourceInfo)
		{
			externalSourceList.Add(externalSourceInfo);
			OnObjectChanged();
		}

		public void DeleteExternalSource(int index)
		{
			if (externalSourceList.Count > index)
			{
				externalSourceList.RemoveAt(index);
				OnObjectChanged();
			}
		}
		#endregion

		#region databaseInfo

		/// <summary>
		/// The owning database, excluded from data-contract serialization. Link reference checks,
		/// internal-link search flags, merge lookups, record-type checks and WriteAccess all depend
		/// on it.
		/// </summary>
		private IPelnemexDatabaseInfo databaseInfo;

		[IgnoreDataMember]
		public IPelnemexDatabaseInfo DatabaseInfo
		{
			get { return databaseInfo; }
			set { databaseInfo = value; }
		}

        /// <summary>
        /// Used only in exception messages. It gives "(null)" when the field has no database.
        /// </summary>
        private string DatabaseName
        {
            get { return ((ISimpleDatabaseInfo)databaseInfo)?.BaseName ?? "(null)"; }
        }   

		#endregion

        #region indexList

        /// <summary>
        /// Filled from outside through IndexList. Clone replaces it with an empty collection.
        /// </summary>
        private IIndexCollection indexList = new IndexCollection();

        public IIndexCollection IndexList
        {
            get { return indexList; }
        }

        private IIndexInfo preferredIndex;

        /// <summary>
        /// Picks the first index whose first index tag equals Tag, or equals LinkRefTag when that
        /// is set. For example, Tag "au", LinkRefTag "lr" and indexes starting with "ti" then "lr"
        /// select the second index. A found index is cached. While nothing matches, the search runs
        /// again on each read.
        /// </summary>
        public IIndexInfo PreferredIndex
        {
            get 
            {
				if (preferredIndex == null)
					foreach (IIndexInfo indexInfo in indexList)
					{
						string firstIndexTag = indexInfo.FirstIndexTag;
						if (firstIndexTag == Tag || (!string.IsNullOrEmpty(LinkRefTag) && LinkRefTag == firstIndexTag))
						{
							preferredIndex = indexInfo;
							break;
						}
					}	
				return preferredIndex;
			}	    
        }
        #endregion

		#region inPointTag

		/// <summary>
		/// Starts null rather than empty. The getter maps null to an empty string, and the Writer
		/// trim treats null and empty alike.
		/// </summary>
		private string inPointTag;

		[DataMember]
		public string InPointTag
		{
			get { return inPointTag == null ? string.Empty : inPointTag.Trim(); }
			set
			{
				if (value != inPointTag)
				{
					inPointTag = value;
					elementCount = Math.Max(elementCount, 80);
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region outPointTag

		private string outPointTag;

		[DataMember]
		public string OutPointTag
		{
			get { return outPointTag == null ? string.Empty : outPointTag.Trim(); }
			set
			{
				if (value != outPointTag)
				{
					outPointTag = value;
					elementCount = Math.Max(elementCount, 81);
					OnObjectChanged();
				}
			}
		}
        #endregion

		#region mediaStorageType

		private MediaStorageType mediaStorageType;

		[DataMember]
		public MediaStorageType MediaStorageType
		{
			get { return mediaStorageType; }
			set
			{
				if (value != mediaStorageType)
				{
					mediaStorageType = value;
					elementCount = Math.Max(elementCount, 82);
					OnObjectChanged();
				}
			}
		}
        #endregion

		#region mediaRetrievalType

		private MediaRetrievalType mediaRetrievalType;

		[DataMember]
		public MediaRetrievalType MediaRetrievalType
		{
			get { return mediaRetrievalType; }
			set
			{
				if (value != mediaRetrievalType)
				{
					mediaRetrievalType = value;
					elementCount = Math.Max(elementCount, 83);
					OnObjectChanged();
				}
			}
		}
        #endregion

		#region detailScreen

		private string detailScreen;

		[DataMember]
		public string DetailScreen
		{
			get { return detailScreen == null ? string.Empty : detailScreen.Trim(); }
			set
			{
				if (value != detailScreen)
				{
					detailScreen = value;
					elementCount = Math.Max(elementCount, 84);
					OnObjectChanged();
				}
			}
		}
        #endregion

		#region relatedTag

		private string relatedTag = string.Empty;

		[DataMember]
		public string RelatedTag
		{
			get { return relatedTag; }
			set
			{
				if (value != relatedTag)
				{
					relatedTag = value;
					elementCount = Math.Max(elementCount, 85);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Not cached. A linked field is related-searchable. Otherwise the database's internal link
		/// list is asked for a related tag, which requires DatabaseInfo to be set.
		/// </summary>
		public bool RelatedSearchPossible
		{
			get { return IsLinked || !String.IsNullOrEmpty(databaseInfo.InternalLinkList.RelatedTag(Tag)); }
		}
		#endregion 

		#region isInheritable

		private bool isInheritable;

		[DataMember]
		public bool IsInheritable
		{
			get { return isInheritable; }
			set
			{
				if (value != isInheritable)
				{
					isInheritable = value;
					elementCount = Math.Max(elementCount, 86);
					OnObjectChanged();
				}
			}
		}
        #endregion

		#region exclusiveEnumeration

		/// <summary>
		/// Defaults to true, and Writer treats true as the default when trimming. Reader consumes
		/// its slot but always sets true.
		/// </summary>
		private bool exclusiveEnumeration = true;

		[DataMember]
		public bool ExclusiveEnumeration
		{
			get { return exclusiveEnumeration; }
			set
			{
				if (value != exclusiveEnumeration)
				{
					exclusiveEnumeration = value;
					elementCount = Math.Max(elementCount, 89);
					OnObjectChanged();
				}
			}
		}
        #endregion

		#region mergeGoupedMetaData

		private bool mergeGroupedMetaData;

		[DataMember]
		public bool MergeGroupedMetaData
		{
			get { return mergeGroupedMetaData; }
			set
			{
				if (value != mergeGroupedMetaData)
				{
					mergeGroupedMetaData = value;
					elementCount = Math.Max(elementCount, 90);
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region Reverse relation formatString

		/// <summary>
		/// Not marked as a DataMember, so only the binary stream carries it. The same holds for
		/// Notes, the pseudonym tags and SummaryFormatString below.
		/// </summary>
		private string relationFormatString = string.Empty;

		public string RelationFormatString
		{
			get { return relationFormatString; }
			set
			{
				if (value != relationFormatString)
				{
					relationFormatString = value;
					elementCount = Math.Max(elementCount, 91);
					OnObjectChanged();
				}
			}
		}
        #endregion

        #region relations
        /// <summary>
        /// Appends one empty entry per language, the same layout the constructor gives the other
        /// multilingual lists. It does not clear entries that are already there.
        /// </summary>
        public void InitTextCollection(ILanguageTextCollection languageTextCollection)
        {
            foreach (LanguageType languageType in Enum.GetValues(typeof(LanguageType)))
            {
                languageTextCollection.Add(new LanguageText(languageType, string.Empty));
            }
        }

		#region relationTextList

		private LanguageTextCollection relationTextList = new LanguageTextCollection();
		private int relationTextCount;

		public void AddRelationText(string text)
		{
			// the relationship text collection may not be instantiated yet - in this case initialize with language text objects
			if (relationTextList.Count == 0)
				InitTextCollection(relationTextList);

			if (relationTextCount >= relationTextList.Count)
				return;

			relationTextList[relationTextCount++].Text = text;
		}

		[DataMember]
		public ILanguageTextCollection RelationTextList
		{
			get { return relationTextList; }
            // The setter casts to LanguageTextCollection, so passing any other
            // ILanguageTextCollection implementation throws InvalidCastException.
            set { relationTextList = (LanguageTextCollection)value; }
		}
		#endregion

		#region reverseRelationTextList

		private LanguageTextCollection reverseRelationTextList = new LanguageTextCollection();
		private int reverseRelationTextCount;

		public void AddReverseRelationText(string text)
		{
			// the reverse relationship text collection may not be instantiated yet - in this case initialize with language text objects
			if (reverseRelationTextList.Count == 0)
				InitTextCollection(reverseRelationTextList);

			if (reverseRelationTextCount >= reverseRelationTextList.Count)
				return;

			reverseRelationTextList[reverseRelationTextCount++].Text = text;
		}

		[DataMember]
		public ILanguageTextCollection ReverseRelationTextList
		{
			get { return reverseRelationTextList; }
            set { reverseRelationTextList = (LanguageTextCollection)value; }
		}
		#endregion
		#endregion

		#region Obsolete notes

		/// <summary>
		/// Slot 93, floor 94, and the fourth value from the top that Writer checks when trimming.
		/// </summary>
		private string notes = string.Empty;
		public override string Notes
		{
			get
			{
				return notes;
			}
			set
			{
				if (value != notes)
				{
					notes = value;
					elementCount = Math.Max(elementCount, 94);
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region ToolKit pseudonym fields

		/// <summary>
		/// Slots 94 to 96 end the fixed layout, so they are the first values Writer checks and
		/// drops when they are empty.
		/// </summary>
		private string pseudonymForTag = string.Empty;

		public string PseudonymForTag
		{
			get { return pseudonymForTag; }
			set
			{
				if (pseudonymForTag != value)
				{
					pseudonymForTag = value;
					elementCount = Math.Max(elementCount, 95);
					OnObjectChanged();
				}
			}
		}

		private string pseudonymTag = string.Empty;

		public string PseudonymTag
		{
			get { return pseudonymTag; }
			set
			{
				if (pseudonymTag != value)
				{
					pseudonymTag = value;
					elementCount = Math.Max(elementCount, 96);
					OnObjectChanged();
				}
			}
		}

		private string summaryFormatString;

		public string SummaryFormatString
		{
			get { return summaryFormatString; }
			set
			{
				if (summaryFormatString != value)
				{
					summaryFormatString = value;
					elementCount = Math.Max(elementCount, 97);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Cached like the other search flags. It is true for a linked field with a non-blank
		/// pseudonym tag, or when an internal Synonym link has this field's Tag as its term tag.
		/// </summary>
		private bool? pseudonymSearchPossible;
		public bool PseudonymSearchPossible
		{
			get
			{
				if (!pseudonymSearchPossible.HasValue)
				{
					pseudonymSearchPossible = false;

					if (DatabaseInfo != null)
					{
						pseudonymSearchPossible = (IsLinked && !string.IsNullOrWhiteSpace(pseudonymTag)) ||
												  DatabaseInfo.InternalLinkList.Any(
													  internalLinkInfo => internalLinkInfo.LinkType == InternalLinkType.Synonym && internalLinkInfo.TermTag == Tag);
					}
				}
				return pseudonymSearchPossible.Value;
			}
		}
		#endregion

        #region Reader/Writer
        /// <summary>
        /// Reads only the slots below elementCount, each behind the same threshold Writer uses, and
        /// assigns backing fields directly, so no setter validation, notification or floor raise
        /// runs. Flags use 1 for true, except the strict-validation, forcing-allowed and repeated
        /// flags, where 0 means true. The records Writer appends after the fixed slots are not read
        /// here.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			if (elementCount > 0)
			{
				// Slot 0 holds a single composed path. PelnemexPath splits it into directory, base
				// name and dataset, which is the reverse of what GetLinkedPath builds.
				linkedDatabasePath = PelnemexFileIO.StringReader(binaryReader, characterSet);

				// split up the linked field into directory, database and dataset component
				var pelnemexPath = new PelnemexPath(linkedDatabasePath);
				linkedDirectory = pelnemexPath.DirectoryPath;
				linkedDatabase = pelnemexPath.BaseName;
				linkedDataset = pelnemexPath.CurrentDataset;                
			}
			if (elementCount > 1)
				linkIndexTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 2)
				tag = PelnemexFileIO.StringReader(binaryReader, characterSet).Trim();
			// For this flag, 0 on disk means true.
			if (elementCount > 4)
				linkStrictValidation = ((short)binaryReader.ReadInt16() == 0);
			if (elementCount > 6)
				linkRefTag = PelnemexFileIO.StringReader(binaryReader, characterSet).Trim();
			if (elementCount > 8)
				linkForcingAllowed = ((short)binaryReader.ReadInt16() == 0);
			if (elementCount > 9)
				preferredTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 10)
				equivalentTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 11)
				narrowerTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 12)
				multiOccurrenceLink = ((short)binaryReader.ReadInt16() != 0);
			if (elementCount > OldEnumerateFieldType)
				linkScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 14)
				zoomScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 15)
				editScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 16)
				filterAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 17)
				commandAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 18)
				pelnemexObjectTextList[0].Text = (PelnemexFileIO.StringReader(binaryReader, characterSet));
			if (elementCount > 19)
				length = (short)binaryReader.ReadInt16();
			if (elementCount > 20)
			{
				// A stored 13 marks the field as an enumeration. The type that remains is the
				// stored number, with 0 or negative values raised to 1.
				int type = binaryReader.ReadInt16();
				if (type == OldEnumerateFieldType)
				{
					isEnumeration = true;
					this.type = FieldTypeEnum.VirtualLinked;
				}
				this.type = (FieldTypeEnum)((type >= 1) ? type : 1);                
			}
			if (elementCount > 21)
			{
				// An unlinked field has its link parts and link index tag emptied even if the
				// stream held values for them. LinkReverseTag is kept.
				isLinked = ((short)binaryReader.ReadInt16() != 0);
				if (isLinked == false)
				{
					linkedDirectory = string.Empty;
					linkedDatabase = string.Empty;
					linkedDataset = string.Empty;
					linkIndexTag = string.Empty;
				}
			}
			if (elementCount > 22)
				forceInDatasetTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 23)
				searchScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 24)
				linkReverseTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 27)
				broaderTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			// When slot 28 is present, it overrides any enumeration flag set from the type code
			// above.
			if (elementCount > 28)
				isEnumeration = ((short)binaryReader.ReadInt16() != 0);
			// elementCount == 29 & 30; Only used in versions not supplied to customers
			if (elementCount > 30)
				linkDomainName = PelnemexFileIO.StringReader(binaryReader, characterSet).Trim();
			if (elementCount > 31)
				z3950UseAttribute = (int)(short)binaryReader.ReadInt16();
			if (elementCount > 32)
				z3950Grs1TagPath = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 33)
				marcTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 34)
				sGmlTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 35)
				z3950TagSet = (int)(short)binaryReader.ReadInt16();
			if (elementCount > 36)
				linkDomainTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 37)
				defaultValueType = (DefaultType)binaryReader.ReadInt16();
			if (elementCount > 40)
				enumerationType = (EnumerationType)binaryReader.ReadInt16();
			if (elementCount > 41)
				enumerationSourceTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 45)
				groupName = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 49)
				semanticFactorTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 52)
				autoNumberStartString = PelnemexFileIO.StringReader(binaryReader, characterSet);
			// These are the 16-bit start value and increment. When the count also exceeds 63 or
			// 64, the 32-bit values read further down replace them. For example, a count of 70
			// reads both, and the 32-bit value wins.
			if (elementCount > 53)
				autoNumberStartValue = (int)(short)binaryReader.ReadInt16();
			if (elementCount > 54)
				autoNumberIncrement = (int)(short)binaryReader.ReadInt16();
			if (elementCount > 55)
				autoNumberEndString = (PelnemexFileIO.StringReader(binaryReader, characterSet));
			if (elementCount > 56)
				autoNumberFormatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 57)
				autoNumberCalculateMoment = (AutomaticNumberAssignmentMomentType)binaryReader.ReadInt16();
			if (elementCount > 58)
				autoNumberAssignment = (AutomaticNumberAssignmentType)binaryReader.ReadInt16();
			// Inverted: 0 on disk means repeated.
			if (elementCount > 59)
				repeated = ((short)binaryReader.ReadInt16() == 0);
			if (elementCount > 60)
				exchangeable = (ExchangeableType)binaryReader.ReadInt16();
			if (elementCount > 61)
				sortOrder = (SortOrderType)binaryReader.ReadInt16();
			if (elementCount > 62)
				enumerationSortOrder = (EnumerationSortOrderType)binaryReader.ReadInt16();
			// Overrides the 16-bit value read from slot 53.
			if (elementCount > 63)
				autoNumberStartValue = binaryReader.ReadInt32();
			if (elementCount > 64)
				autoNumberIncrement = binaryReader.ReadInt32();
			if (elementCount > 66)
				formatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 67)
			{
				// Loaded raw, without the moment update that the StorageType setter performs, so
				// the moment read from slot 57 stays as stored.
				short st = (short)binaryReader.ReadInt16();
				storageType = (StorageType)st;
			}
			if (elementCount > 68)
				isMultiLingual = ((short)binaryReader.ReadInt16() != 0);
			if (elementCount > 69)
				doNotShowInList = ((short)binaryReader.ReadInt16() != 0);
			if (elementCount > 70)
				presentationFormat = binaryReader.ReadInt32();
			if (elementCount > 71)
				retrievalPath = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 72)
				thumbnailRetrievalPath = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 73)
				rangeStartTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 74)
				rangeEndTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 75)
				excludeFromFullTextIndex = ((short)binaryReader.ReadInt16() != 0);
			// elementCount == 76; Only used in versions not supplied to customers
			if (elementCount > 77)
				contextTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 78)
				doNotUseLinkScreen = ((short)binaryReader.ReadInt16() != 0);
			if (elementCount > 79)
				inPointTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 80)
				outPointTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 81)
				mediaStorageType = (MediaStorageType)binaryReader.ReadInt16();
			if (elementCount > 82)
				mediaRetrievalType = (MediaRetrievalType)binaryReader.ReadInt16();
			if (elementCount > 83)
				detailScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 84)
				relatedTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (ElementCount > 85)
				isInheritable = ((short)binaryReader.ReadInt16() != 0);
			// elementCount == 86..87; Only used in versions not supplied to customers
			if (elementCount > 88)
			{
				// The stored value is consumed so the stream stays aligned, but it is not used:
				// exclusiveEnumeration is set to true.
				binaryReader.ReadInt16();
				exclusiveEnumeration = true;
			}
			if (elementCount > 89)
				mergeGroupedMetaData = ((short)binaryReader.ReadInt16() != 0);
			if (elementCount > 90)
				relationFormatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 93)
				notes = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 94)
				pseudonymForTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 95)
				pseudonymTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 96)
				summaryFormatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
		}

	    /// <summary>
	    /// Writes a leading short 12, then the trimmed elementCount, then each fixed slot below the
	    /// count, then one record per list entry. elementCount keeps its trimmed value after the
	    /// call. Every slot emitted here must be read by Reader at the same position and with the
	    /// same width.
	    /// </summary>
	    public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			binaryWriter.Write((short)12);

			#region Set elementCount
			// Checks the slots from the highest down, nesting each test inside the previous one,
			// and lowers elementCount with Math.Min while the trailing values are empty, false or
			// default. The first slot holding data ends the walk. Example: summary format and both
			// pseudonym tags empty but notes set gives a cap of 94, so notes (slot 93) is written
			// and slots 94 to 96 are not.
			if (string.IsNullOrWhiteSpace(summaryFormatString))
			{
				// 97
				elementCount = Math.Min(elementCount, 96);
				if (string.IsNullOrWhiteSpace(pseudonymTag))
				{
					// 96
					elementCount = Math.Min(elementCount, 95);
					if (string.IsNullOrWhiteSpace(pseudonymForTag))
					{
						// 95
						elementCount = Math.Min(elementCount, 94);
						if (notes == null || notes == string.Empty)
						{
							// 93
							elementCount = Math.Min(elementCount, 93);
							if (relationFormatString == null || relationFormatString == string.Empty)
							{
								// 91
								elementCount = Math.Min(elementCount, 90);
								if (mergeGroupedMetaData == false)
								{
									// 90
									elementCount = Math.Min(elementCount, 89);
									// For this flag true is the default, so only a false value
									// keeps slot 88 in the output.
									if (exclusiveEnumeration == true)
									{
										elementCount = Math.Min(elementCount, 86);
										if (isInheritable == false)
										{
											elementCount = Math.Min(elementCount, 85);
											if (relatedTag == null || relatedTag == string.Empty)
											{
												elementCount = Math.Min(elementCount, 84);
												if (detailScreen == null || detailScreen == string.Empty)
												{
													elementCount = Math.Min(elementCount, 83);
													// Databases and Database are the default media
													// settings here. Any other value keeps slots 82 and
													// 81.
													if (mediaRetrievalType == MediaRetrievalType.Databases)
													{
														elementCount = Math.Min(elementCount, 82);
														if (mediaStorageType == MediaStorageType.Database)
														{
															elementCount = Math.Min(elementCount, 81);
															if (outPointTag == null || outPointTag == string.Empty)
															{
																elementCount = Math.Min(elementCount, 80);
																if (inPointTag == null || inPointTag == string.Empty)
																{
																	elementCount = Math.Min(elementCount, 79);
																	if (doNotUseLinkScreen == false)
																	{
																		elementCount = Math.Min(elementCount, 78);
																		if (contextTag == null || contextTag == string.Empty)
																		{
																			elementCount = Math.Min(elementCount, 77);
																			if (excludeFromFullTextIndex == false)
																			{
																				elementCount = Math.Min(elementCount, 76);
																				if (rangeEndTag == null || rangeEndTag == string.Empty)
																				{
																					elementCount = Math.Max(elementCount, 75);
																					if (rangeStartTag == null || rangeStartTag == string.Empty)
																					{
																						elementCount = Math.Max(elementCount, 74);
																						if (thumbnailRetrievalPath == null || thumbnailRetrievalPath == string.Empty)
																						{
																							elementCount = Math.Max(elementCount, 73);
																							if (retrievalPath == null || retrievalPath == string.Empty)
																							{
																								elementCount = Math.Max(elementCount, 72);
																								if (presentationFormat <= 0)
																								{
																									elementCount = Math.Max(elementCount, 71);
																									if (doNotShowInList == false)
																									{
																										elementCount = Math.Min(elementCount, 70);
																										if (isMultiLingual == false)
																										{
																											elementCount = Math.Min(elementCount, 69);
																											if (storageType == StorageType.Internal)
																											{
																												elementCount = Math.Min(elementCount, 68);
																												if (formatString == null || formatString == string.Empty)
																												{
																													elementCount = Math.Min(elementCount, 67);
																													// 66 was conversionformat 
																													if (autoNumberIncrement == 0)
																													{
																														elementCount = Math.Min(elementCount, 65);
																														if (autoNumberStartValue == 0)
																														{
																															elementCount = Math.Min(elementCount, 64);
																															if (enumerationSortOrder == EnumerationSortOrderType.Unsorted)
																															{
																																elementCount = Math.Min(elementCount, 63);
																															}
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			} 
			#endregion

			// The count goes out before the slots, because Reader bounds every slot test by it.
			binaryWriter.Write((short)elementCount);
			if (elementCount > 0)
			{
				// Composed from the three raw link parts, in the form Reader splits back.
				var linkedField = GetLinkedPath();
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkedField);
			}
			if (elementCount > 1)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkIndexTag);
			if (elementCount > 2)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, tag);
			if (elementCount > 4)
				binaryWriter.Write((short)((linkStrictValidation) ? 0 : 1));
			if (elementCount > 6)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkRefTag);
			if (elementCount > 8)
				binaryWriter.Write((short)((linkForcingAllowed) ? 0 : 1));
			if (elementCount > 9)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, preferredTag);
			if (elementCount > 10)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, equivalentTag);
			if (elementCount > 11)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, narrowerTag);
			if (elementCount > 12)
				binaryWriter.Write((short)((multiOccurrenceLink) ? 1 : 0));
			if (elementCount > OldEnumerateFieldType)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkScreen);
			if (elementCount > 14)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, zoomScreen);
			if (elementCount > 15)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, editScreen);
			if (elementCount > 16)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, filterAdapl);
			if (elementCount > 17)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, commandAdapl);
			// Entry 0 of the object text list, the invariant name. The other languages follow
			// later as separate name records.
			if (elementCount > 18)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, (pelnemexObjectTextList.Count > 0) ? pelnemexObjectTextList[0].ToString() : string.Empty);
			if (elementCount > 19)
				binaryWriter.Write((short)length);
			if (elementCount > 20)
				binaryWriter.Write((short)type);
			if (elementCount > 21)
				binaryWriter.Write((short)((isLinked) ? 1 : 0));
			if (elementCount > 22)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, forceInDatasetTag);
			if (elementCount > 23)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, searchScreen);
			if (elementCount > 24)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkReverseTag);
			if (elementCount > 27)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, broaderTag);
			if (elementCount > 28)
				binaryWriter.Write((short)((isEnumeration) ? 1 : 0));
			// elementCount == 29 & 30; Only used in versions not supplied to customers
			if (elementCount > 30)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkDomainName);
			if (elementCount > 31)
				binaryWriter.Write((short)z3950UseAttribute);
			if (elementCount > 32)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, z3950Grs1TagPath);
			if (elementCount > 33)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, marcTag);
			if (elementCount > 34)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, sGmlTag);
			if (elementCount > 35)
				binaryWriter.Write((short)z3950TagSet);
			if (elementCount > 36)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, linkDomainTag);
			if (elementCount > 37)
				binaryWriter.Write((short)defaultValueType);
			if (elementCount > 40)
				binaryWriter.Write((short)enumerationType);
			if (elementCount > 41)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, enumerationSourceTag);
			if (elementCount > 45)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, groupName);
			if (elementCount > 49)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, semanticFactorTag);
			if (elementCount > 52)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, autoNumberStartString);
			// Placeholders in the 16-bit start value and increment slots. The real values go into
			// slots 63 and 64 as 32-bit ints.
			if (elementCount > 53)
				binaryWriter.Write((short)0);
			if (elementCount > 54)
				binaryWriter.Write((short)0);
			if (elementCount > 55)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, autoNumberEndString);
			if (elementCount > 56)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, autoNumberFormatString);
			if (elementCount > 57)
				binaryWriter.Write((short)autoNumberCalculateMoment);
			if (elementCount > 58)
				binaryWriter.Write((short)autoNumberAssignment);
			if (elementCount > 59)
				binaryWriter.Write((short)((repeated) ? 0 : 1));
			if (elementCount > 60)
				binaryWriter.Write((short)exchangeable);
			if (elementCount > 61)
				binaryWriter.Write((short)sortOrder);
			if (elementCount > 62)
				binaryWriter.Write((short)enumerationSortOrder);
			if (elementCount > 63)
				binaryWriter.Write(autoNumberStartValue);
			if (elementCount > 64)
				binaryWriter.Write(autoNumberIncrement);
			// elementCount == 65; only used in versions not supplied to customers
			if (elementCount > 66)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, formatString);
			if (elementCount > 67)
				binaryWriter.Write((short)storageType);
			if (elementCount > 68)
				binaryWriter.Write((short)((isMultiLingual) ? 1 : 0));
			if (elementCount > 69)
				binaryWriter.Write((short)((doNotShowInList) ? 1 : 0));
			if (elementCount > 70)
				binaryWriter.Write((int)presentationFormat);
			if (elementCount > 71)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, retrievalPath);
			if (elementCount > 72)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, thumbnailRetrievalPath);
			if (elementCount > 73)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, rangeStartTag);
			if (elementCount > 74)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, rangeEndTag);
			if (elementCount > 75)
				binaryWriter.Write((short)((excludeFromFullTextIndex) ? 1 : 0));
			// elementCount == 76; not used
			if (elementCount > 77)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, contextTag);
			if (elementCount > 78)
				binaryWriter.Write((short)((doNotUseLinkScreen) ? 1 : 0));
			if (elementCount > 79)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, inPointTag);
			if (elementCount > 80)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, outPointTag);
			if (elementCount > 81)
				binaryWriter.Write((short)mediaStorageType);
			if (elementCount > 82)
				binaryWriter.Write((short)mediaRetrievalType);
			if (elementCount > 83)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, detailScreen);
			if (elementCount > 84)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, relatedTag);
			if (elementCount > 85)
				binaryWriter.Write((short)((isInheritable) ? 1 : 0));
			// elementCount == 86, 87; not used
			if (elementCount > 88)
				binaryWriter.Write((short)((exclusiveEnumeration) ? 1 : 0));
			if (elementCount > 89)
				binaryWriter.Write((short)((mergeGroupedMetaData) ? 1 : 0));
			if (elementCount > 90)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, relationFormatString);
			if (elementCount > 93)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, notes);
			if (elementCount > 94)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pseudonymForTag);
			if (elementCount > 95)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pseudonymTag);
			if (elementCount > 96)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, summaryFormatString);

			// merge fields
			foreach (MergeInfo mergeInfo in mergeTagList)
				mergeInfo.Writer(binaryWriter, characterSet, ObjectType.MergeTag);

			// writeback fields
			foreach (MergeInfo mergeInfo in writeBackTagList)
				mergeInfo.Writer(binaryWriter, characterSet, ObjectType.WriteBackTag);

			// object names
			for (int language = 1; language < pelnemexObjectTextList.Count; language++)
			{
				// Each extra-language name is a small record: a short code, a short 1, then the
				// text. Index 0 is skipped because slot 18 already carries it.
				binaryWriter.Write((short)20);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[language].ToString());
			}

			// Access rights
			foreach (AccessInfo accessInfo in AccessList)
			{
				// The type is set on the stored entry itself before writing, so entries in
				// AccessList keep ObjectType.FieldRole after the call.
				accessInfo.ObjectType = ObjectType.FieldRole;
				accessInfo.Writer(binaryWriter, characterSet);
			}

			// enumerated field values
			foreach (IEnumerationValueInfo enumInfo in enumerationValueList)
			{
				((EnumerationValueInfo)enumInfo).Writer(binaryWriter, characterSet);
			}

			// defaults
			foreach (LanguageText languageText in defaultsList)
			{
				// Writes one record per language slot, so an empty default still produces a
				// record, in constructor order.
				binaryWriter.Write((short)34);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, languageText.Text);
			}

			// merge list fields
			foreach (MergeInfo mergeInfo in mergeListList)
			{
				mergeInfo.Writer(binaryWriter, characterSet, ObjectType.MergeListTag);
			}

			// method names
			foreach (LanguageText languageText in methodTextList)
			{
				binaryWriter.Write((short)38);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, languageText.Text);
			}

			// screen labels
			foreach (LanguageText languageText in screenLabelTextList)
			{
				binaryWriter.Write((short)39);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, languageText.Text);
			}

			// language tags
			foreach (ILanguageTagInfo info in languageTagList)
			{
				((LanguageTagInfo)info).Writer(binaryWriter, characterSet);
			}

			// external sources
			foreach (IExternalSourceInfo info in externalSourceList)
			{
				((ExternalSourceInfo)info).Writer(binaryWriter, characterSet);
			}

			// role-specific right information
			foreach (IAccessInfo recordTypeInfo in recordTypeRoles)
			{
				// Entries are retagged as RecordTypeRole on the stored objects before writing, so
				// they serialize differently from the field roles above.
				recordTypeInfo.ObjectType = ObjectType.RecordTypeRole;
				recordTypeInfo.Writer(binaryWriter, characterSet);
			}

			// relationship texts
			if (relationTextList.HasValues())
			{
				foreach (var languageText in relationTextList)
				{
					// Relation texts are written only when HasValues reports content, unlike
					// method and label texts, which are written for every language slot.
					binaryWriter.Write((short)ObjectType.RelationText);
					binaryWriter.Write((short)1);
					PelnemexFileIO.StringWriter(binaryWriter, characterSet, languageText.Text);
				}
			}

			// reverse relationship texts
			if (reverseRelationTextList.HasValues())
			{
				foreach (var languageText in reverseRelationTextList)
				{
					binaryWriter.Write((short)ObjectType.ReverseRelationText);
					binaryWriter.Write((short)1);
					PelnemexFileIO.StringWriter(binaryWriter, characterSet, languageText.Text);
				}
			}
		}
        #endregion

        #region Indexes


        #region indexed

        /// <summary>
        /// Based on the index list attached from outside. A clone starts with an empty list and
        /// reports false.
        /// </summary>
        public bool Indexed
        {
            get { return indexList.Count > 0; }
        }
        #endregion

        #region termIndexed

        /// <summary>
        /// Computed once on the first read of TermIndexed and then kept. WordIndexed works the same
        /// way for FreeText indexes.
        /// </summary>
        bool? termIndexed;

        public bool TermIndexed
        {
            get
            {
                if (!termIndexed.HasValue)
                {
                	termIndexed = indexList.Any(indexInfo => indexInfo.LogicalKeyType == IndexType.Text);
                }
                return termIndexed.Value;
            }
        }

        /// <summary>
        /// Not cached. Returns the first Text-type index or null. Each entry is cast to IndexInfo,
        /// so the list must hold that class, and WordIndex follows the same rule.
        /// </summary>
        public IndexInfo TermIndex
        {
            get
            {
                foreach (IndexInfo indexInfo in indexList)
                {
                    if (indexInfo.LogicalKeyType == IndexType.Text)
                        return indexInfo;
                }
                return null;
            }
        }
        #endregion

        #region wordIndexed

        bool? wordIndexed;

        public bool WordIndexed
        {
            get
            {
				if (!wordIndexed.HasValue)
				{
					wordIndexed = indexList.Any(indexInfo => indexInfo.LogicalKeyType == IndexType.FreeText);
				}
                return wordIndexed.Value;
            }
        }

        public IndexInfo WordIndex
        {
            get
            {
                foreach (IndexInfo indexInfo in indexList)
                {
                    if (indexInfo.LogicalKeyType == IndexType.FreeText)
                        return indexInfo;
                }
                return null;
            }
        }
        #endregion

        #region uniqueKeys

        /// <summary>
        /// Depends on PreferredIndex, so a field whose tag and link reference match no index
        /// reports no unique keys.
        /// </summary>
        public bool UniqueKeys
        {
            get 
			{
				return PreferredIndex != null && PreferredIndex.UniqueKeys;
			}
        }
        #endregion

		#endregion

        #region Name
        /// <summary>
        /// Reads and writes entry 0 of the object text list as is: no trim, no notification and no
        /// elementCount change, unlike InvariantName.
        /// </summary>
        public string Name
        {
            get
            {
                return pelnemexObjectTextList[0].Text;
            }
            set
            {
				pelnemexObjectTextList[0].Text = value;
            }
        }
        #endregion

        #region clone object

        /// <summary>
        /// MemberwiseClone copies every field. The listed collections are then replaced by their
        /// own Clone results, so the copy's lists can be edited apart from the original's.
        /// Reference fields not reassigned here keep pointing at the same instances as the
        /// original.
        /// </summary>
        public object Clone()
        {
            FieldInfo newFieldInfo = (FieldInfo)this.MemberwiseClone();

            // Clone collection objects
            newFieldInfo.TextList = (LanguageTextCollection)((ICloneable)TextList).Clone();
            newFieldInfo.AccessList = (AccessInfoList)((ICloneable)AccessList).Clone();      
            newFieldInfo.enumerationValueList = (EnumerationValueCollection)((ICloneable)enumerationValueList).Clone();
            newFieldInfo.languageTagList = (LanguageTagCollection)((ICloneable)languageTagList).Clone();
            newFieldInfo.mergeListList = (MergeList)((ICloneable)mergeListList).Clone();
            newFieldInfo.mergeTagList = (MergeList)((ICloneable)mergeTagList).Clone();
            newFieldInfo.writeBackTagList = (MergeList)((ICloneable)writeBackTagList).Clone();
            newFieldInfo.languageTagList = (LanguageTagCollection)((ICloneable)languageTagList).Clone();
            newFieldInfo.recordTypeRoles = (AccessInfoList)((ICloneable)RecordTypeRoles).Clone();
            newFieldInfo.relationTextList = (LanguageTextCollection)((ICloneable)RelationTextList).Clone();
            newFieldInfo.reverseRelationTextList = (LanguageTextCollection)((ICloneable)ReverseRelationTextList).Clone();
        
            // Remove references to databaseinfo and linkeddatabaseInfo for both fieldInfo objects
            var dbInfo = (DatabaseInfo)newFieldInfo.databaseInfo;
            if (dbInfo != null)
                dbInfo.CreateIndex = null;

            var lDbInfo = (DatabaseInfo)newFieldInfo.linkedDatabaseInfo;
            if (lDbInfo != null)
                lDbInfo.CreateIndex = null;

            // The copy is detached from any database, so every lookup that needs DatabaseInfo
            // behaves as for a free-standing field until it is set again.
            newFieldInfo.databaseInfo = null;
            newFieldInfo.linkedDatabaseInfo = null;

            // Reset the database indexes
            newFieldInfo.indexList = new IndexCollection();

            // Clear/reset the events & handlers
            newFieldInfo.typeChanged = null;
            // Without this, the copy would carry the original's delegate lists, and its events
            // would call the original's subscribers.
            newFieldInfo.isLinkedChanged = null;
            newFieldInfo.isEnumerationChanged = null;
            newFieldInfo.defaultTypeChanged = null;
            newFieldInfo.enumerationTypeChanged = null;
            newFieldInfo.autoNumberFieldChanged = null;
            newFieldInfo.storageTypeChanged = null;
            newFieldInfo.AccessListChanged = null;

            // Re-initialise the InPoint/OutPoint handlers
            newFieldInfo.ResetHandlers();

            return newFieldInfo;
        }
        #endregion

        #region ToString
        /// <summary>
        /// For example, tag "ti" with name "title" gives "ti [title]", and an empty name gives just
        /// "ti".
        /// </summary>
        public override string ToString()
        {
            // returns the Tag/Name identifier of the field object.
            // if Name is empty, returns only the Tag name...
            string id = Tag;
            if (!String.IsNullOrEmpty(Name))
                id += " [" + Name + "]";
            return id;
        }
        #endregion
          
		#region Neutral values
        /// <summary>
        /// language is a position in each value's TextList. The first value whose text at that
        /// position equals data wins, and values with fewer texts are skipped. For example, with
        /// values "y" (texts "yes","ja") and "n" (texts "no","nein"), language 1 and data "nein"
        /// return "n". No match returns null.
        /// </summary>
        public string GetNeutralValue(int language, string data)
        {
            // retrieves the neutralvalue that matches a specific language value, if present.
            foreach (IEnumerationValueInfo valueInfo in enumerationValueList)
            {
                if (language < valueInfo.TextList.Count &&
                    data == valueInfo.TextList[language].Text)
                    return valueInfo.NeutralValue;
            }
            return null;
        }
		#endregion

		#region HasWriteBackFields

		/// <summary>
		/// Used by CheckWriteBackField on the link field before it scans the write-back list.
		/// </summary>
		public bool HasWriteBackFields
		{
			get { return WriteBackTagList.Count > 0; }
		}
		#endregion

		#region merged fields

		/// <summary>
		/// Looks up the field whose merge tags target this Tag and keeps it as linkFieldInfo. The
		/// answer is cached, and a field checked before it has a database stays marked as not
		/// merged.
		/// </summary>
		private void CheckMergedField()
		{
			if (!isMergedField.HasValue)
			{
				if (databaseInfo != null)
				{
					linkFieldInfo = databaseInfo.FieldInfoCollection.GetByMergeTag(Tag);
					isMergedField = linkFieldInfo != null;
				}
				else
					isMergedField = false;
			}
		}

        // Allows the tag of the list field to be queried
        public IFieldInfo MergeListSource { get; private set; }

        // Sets merged list value
        private void CheckMergedList()
		{
			// Scans every field of the database. The first linked field with a merge-list entry
			// whose destination is this Tag becomes MergeListSource. Without a database, or with
			// no match, the cached answer is false and MergeListSource stays null.
			if (!isMergedList.HasValue)
			{
				isMergedList = false;
				if (databaseInfo != null)
				{
					foreach (var fi in databaseInfo.FieldInfoCollection.Values)
					{
						if (fi.IsLinked && fi.MergeListList.FirstOrDefault(mi => mi.Destination == Tag) != null)
						{
                            MergeListSource = fi;
							isMergedList = true;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Goes through LinkFieldInfo, which runs CheckMergedField first. The answer is true only
		/// when that link field has write-back entries and one of them has this Tag as destination.
		/// </summary>
		private void CheckWriteBackField()
		{
			if (!isWriteBackField.HasValue)
			{
				if (LinkFieldInfo != null && LinkFieldInfo.HasWriteBackFields)
				{
					isWriteBackField = LinkFieldInfo.WriteBackTagList.Any(mergeInfo => mergeInfo.Destination.Equals(Tag));
				}
				else
					isWriteBackField = false;
			}
		}

        private bool? isMergedField;
        private bool? isMergedList;
        private bool? isWriteBackField;

        public bool IsMergedField
        {
            get
            {
                if (!isMergedField.HasValue)
                    CheckMergedField();
                return isMergedField.Value;
            }
        }

        public bool IsMergedList
        {
            get
            {
                if (!isMergedList.HasValue)
                    CheckMergedList();
                return isMergedList.Value;
            }
        }

		public bool IsWriteBackField
		{
			get
			{
				if (!isWriteBackField.HasValue)
					CheckWriteBackField();
				return isWriteBackField.Value;
			}
		}

        bool? isMergedIndex = null;
        IIndexInfo mergedIndex = null;

        /// <summary>
        /// For a merged field whose link field has a link reference tag, finds the merge entry that
        /// targets this Tag. It then looks up that entry's source field in the linked database by
        /// tag or name and takes the source field's preferred index. The attempt runs once, and if
        /// it finds nothing the property keeps returning null.
        /// </summary>
        public IIndexInfo MergedIndex
        {
            get
            {
                if (!isMergedIndex.HasValue)
                {
                    isMergedIndex = false;
                    if (IsMergedField && linkFieldInfo != null)
                    {
						if (!string.IsNullOrEmpty(linkFieldInfo.LinkRefTag))
						{
							foreach (IMergeInfo mergeInfo in linkFieldInfo.MergeTagList)
							{
								if (mergeInfo.Destination == Tag)
								{
									IFieldInfo sourceField = linkFieldInfo.LinkedDatabaseInfo.FindFieldByTagOrName(mergeInfo.Source);

									if (sourceField == null || sourceField.PreferredIndex == null)
										break;

									isMergedIndex = true;
									mergedIndex = sourceField.PreferredIndex;
									break;
								}
							}
						}
                    }
                }

                return mergedIndex;
            }
        }
        #endregion

        #region IsRecordType
        /// <summary>
        /// True only when the database names a record type tag and it equals this field's Tag.
        /// </summary>
        public bool IsRecordType
        {
            get { return DatabaseInfo != null && !String.IsNullOrEmpty(DatabaseInfo.RecordTypeTag) && Tag == DatabaseInfo.RecordTypeTag; }
        }
        #endregion

        #region LinkFieldInfo

        private IFieldInfo linkFieldInfo;

        public IFieldInfo LinkFieldInfo
        {
            get
            {
                CheckMergedField();
                return linkFieldInfo;
            }
        }
        #endregion

        #region IsMemberOfRecordType
        /// <summary>
        /// Field roles take precedence over the database's default record types, and an entry for
        /// the exact record type takes precedence over a Rest entry. Rights other than None and
        /// Restricted mean the field is in scope. Reaching the default-rights step requires
        /// DatabaseInfo to be set.
        /// </summary>
        public bool IsMemberOfRecordType(string recordType)
        {
            bool safeResult = false;

            // Always consider in scope if this is the record type
            if (IsRecordType || (string.IsNullOrEmpty(recordType) && RecordTypeRoles.Count == 0))
                return true;

            // A field without roles is tentatively in scope, but the database defaults below can
            // still override that.
            if (!string.IsNullOrEmpty(recordType) && RecordTypeRoles != null)
            {
                // If no roles are defined for this field
                // it is in the scope of all roles of the database
                if (RecordTypeRoles.Count == 0)
                    safeResult = true;
                else
                {
                    // Find roles defined for record type
                    foreach (IAccessInfo ri in RecordTypeRoles.Where(x => x.Role == recordType))
                    {
                        // Check rights for specified record type
                        if (ri.Rights != AccessType.None && ri.Rights != AccessType.Restricted)
                            return true;
                        else
                            return false;
                    }

                    // Reached only when no role names the record type, so in practice this takes
                    // the first Rest entry. When roles match neither, the decision passes to the
                    // defaults with a tentative false.
                    foreach (IAccessInfo ri in RecordTypeRoles.Where(x => x.Role == recordType || x.Role == Rest))
                    {
                        // Check rights for specified record type
                        if (ri.Rights != AccessType.None && ri.Rights != AccessType.Restricted)
                            return true;
                        else
                            return false;
                    }
                }
            }

            // Check default rights
            if (DatabaseInfo.DefaultRecordTypes.Count > 0)
            {
                // A None entry neither includes nor excludes the field, so the scan moves on to
                // the next matching entry or to the Rest defaults.
                foreach (IAccessInfo ri in DatabaseInfo.DefaultRecordTypes.Where(x => x.Role == recordType))
                {
                    // Check rights for specified record type
                    if (ri.Rights == AccessType.Restricted)
                        return false;

                    if (ri.Rights != AccessType.None)
                        return true;
                }

                // Every Rest default is visited, and the last one that is not None sets the
                // result. Example: field roles {film: Read}, record type "book", defaults {Rest:
                // Restricted} gives false.
                foreach (IAccessInfo ri in DatabaseInfo.DefaultRecordTypes.Where(x => x.Role == PelnemexObject.Rest))
                {
                    // Check rights for specified record type
                    if (ri.Rights == AccessType.Restricted)
                        safeResult = false;
                    else if (ri.Rights != AccessType.None)
                        safeResult = true;
                }
            }

            return safeResult;
        }
        #endregion

        #region Validation

        /// <summary>
        /// Runs the name check, then the group check, then the linkage check. The first failure
        /// throws and stops the rest.
        /// </summary>
        public override void Validate()
        {
            ValidateFieldName();
            ValidateGroupName();
            ValidateLinkage();
        }

        private void ValidateFieldName()
        {
			ILanguageText fieldObjectText = TextList.FirstOrDefault();
			if (fieldObjectText != null && !String.IsNullOrEmpty(fieldObjectText.Text))
				ValidateIdentifier(fieldObjectText.Text, DatabaseName);
        }

        public void ValidateGroupName()
        {
            ValidateIdentifier(groupName, DatabaseName);
        }

        /// <summary>
        /// Rejects any identifier containing a space, &amp;, &lt;, &gt;, a single or double quote,
        /// * or ?. For example, "my field" throws InvalidNameException carrying the database and
        /// the optional language. An empty string passes.
        /// </summary>
        public static void ValidateIdentifier(string identifier, string database, string language = null)
        {
            if (identifier.IndexOfAny(InvalidNameCharacters, 0) >= 0)
                throw new InvalidNameException(identifier, database, language);
        }

        /// <summary>
        /// A linked field with a blank database is unlinked first, which also clears its other link
        /// settings through IsLinked, and then the exception is thrown. The remaining checks only
        /// throw.
        /// </summary>
        public void ValidateLinkage()
        {
            if (IsLinked)
            {
                if (String.IsNullOrWhiteSpace(linkedDatabase))
                {
                    // reset linkage flag
                    IsLinked = false;
                    throw new PelnemexObjectException(string.Format("No linked database defined for field '{0}' in database '{1}'", Tag, DatabaseName));
                }

                // index tag must have been set
                if (String.IsNullOrWhiteSpace(linkIndexTag))
                    throw new PelnemexObjectException(string.Format("No linked index tag defined for field '{0}' in database '{1}'", Tag, DatabaseName));

                // A link reference tag equal to the field's own tag is rejected.
                if (!String.IsNullOrWhiteSpace(linkRefTag) && tag == linkRefTag)
                    throw new PelnemexObjectException(string.Format("Invalid link reference tag '{0}' used for field '{1} ({2})'. They can not be the same.", linkRefTag, Name, Tag));
                    
            }
        }
        #endregion

        #region AutomaticNumber

        /// <summary>
        /// Null prefix or suffix counts as empty. For example, start "INV-", end "/A" and number
        /// "42" give "INV-42/A".
        /// </summary>
        public string AutomaticNumber(string number)
		{
			// returns a complete counter number according to the AutoNumberStartString, AutoNumberFormatString, AutoNumberEndString
			return (AutoNumberStartString ?? string.Empty) + number.ToString() + (AutoNumberEndString ?? string.Empty);
		}
		#endregion
	}
}
