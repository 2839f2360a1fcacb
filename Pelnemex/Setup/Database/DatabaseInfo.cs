/*
 * Holds the schema of one database, loaded from and saved to a binary .inf file: top-level
 * settings, indexes, fields, datasets, internal links, feedback links and several access lists.
 * The constructor that takes a path calls Reader, which decodes a header and then a flat stream of
 * typed records, attaching each child record to the most recently read owner object and pointing
 * every child's change callback back at this object. Writer emits the same records in a fixed
 * order, and elementCount decides how many of the top-level settings are stored. Field lookups
 * search the current dataset's collection before the base collection, and the priref field is
 * created on demand when asked for by its tag or name. Loaded instances are shared through a
 * static cache keyed by directory, base name and dataset.
 */
namespace Pelnemex.Setup.Database
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using Pelnemex.Constants;
    using Pelnemex.Interfaces;
    using Pelnemex.Setup.Constants;
    using Pelnemex.Setup.Database;
    using Pelnemex.Setup.Delegates;
    using Pelnemex.Setup.Exceptions;
    using Newtonsoft.Json;

    /// <summary>
    /// Describes top level information for a descriptive database: database name, access authorization, dataset definitions and schema.
    /// </summary>
    [DataContract]
    [Serializable]
    [JsonObject]
    [KnownType(typeof(DatasetInfo))]
    [KnownType(typeof(IndexCollection))]
    [KnownType(typeof(DatasetCollection))]
    public class DatabaseInfo : TopPelnemexObject, IPelnemexDatabaseInfo
    {
        /// <summary>
        /// Fixed tag "%0" under which the priref field is stored; PrirefFieldInfo matches lookups
        /// against this tag and against PrirefFieldName, and Reader makes sure a field with this
        /// tag exists after every load.
        /// </summary>
        public string PrirefTagName
        {
            get { return "%0"; }
        }

        /// <summary>
        /// Produces "baseName, PhysicalPath", e.g. "books, c:\data\books.inf"; an unset baseName
        /// prints as an empty string because string.Format renders null that way.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", baseName, PhysicalPath);
        }

        public void Add(object argument)
        {
        }

        /// <summary>
        /// Set to true by LocaleID, EnableLeftTruncation, AppendIndex and InsertIndex; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool ReindexingRequired { get; set; }

        // Implementation of IEnumerable as used to enumerate fields in the schema
        private int pos = -1;
        /// <summary>
        /// The object acts as its own enumerator over the base FieldInfoCollection, with the cursor
        /// kept in pos. Because the same instance is returned, only one enumeration can be in
        /// progress at a time; a second foreach started inside the first moves the same cursor.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return (System.Collections.IEnumerator)this;
        }
        [IgnoreDataMember]
        public object Current
        {
            // Returns the base field at the cursor position; the value is only meaningful after
            // MoveNext has returned true.
            get { return FieldInfoCollection.Get(pos); }
        }
        public void Reset()
        {
            pos = -1;
        }
        /// <summary>
        /// Advances while another field exists; at the end it puts pos back to -1 before returning
        /// false, so the next foreach starts from the first field again without calling Reset.
        /// Example with 2 fields: pos goes -1 to 0 (true), 0 to 1 (true), then 1 back to -1
        /// (false).
        /// </summary>
        public bool MoveNext()
        {
            if (pos < FieldInfoCollection.Count - 1) { pos++; return true; }
            else { pos = -1; return false; }
        }

        [IgnoreDataMember]
        public override string Extension
        {
            get { return ".inf"; }
        }

        // Index section

        readonly IIndexCollection deletedIndexes = new IndexCollection();

        /// <summary>
        /// Unlike the other Delete overloads, the removed index is also queued in deletedIndexes so
        /// that DeleteSqlIndexes or DeleteCbfIndexes can remove its storage later; once it leaves
        /// IndexList that queue is the only place this object still holds it.
        /// </summary>
        public void Delete(IIndexInfo indexInfo)
        {
            deletedIndexes.Add(indexInfo);
            IndexList.Remove(indexInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// Removes the field from the base collection only; field collections inside datasets are
        /// left as they are.
        /// </summary>
        public void Delete(IFieldInfo fieldInfo)
        {
            FieldInfoCollection.Remove(fieldInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// This and the following removal methods each take one item out of its list and then raise
        /// a change notification so the database is marked as changed.
        /// </summary>
        public void Delete(IDatasetInfo datasetInfo)
        {
            datasetList.Remove(datasetInfo);
            OnObjectChanged(this);
        }

        public void Delete(IInternalLinkInfo internalLinkInfo)
        {
            InternalLinkList.Remove(internalLinkInfo);
            OnObjectChanged(this);
        }

        public void Delete(FeedbackDatabaseInfo feedbackDatabaseInfo)
        {
            feedbackLinkList.Remove(feedbackDatabaseInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// Empties every feedback link in one step and raises a single change notification.
        /// </summary>
        public void ClearFeedbackDatabaseList()
        {
            feedbackLinkList.Clear();
            OnObjectChanged(this);
        }

        /// <summary>
        /// Perform housekeeping to delete database. Clears all associated database files so that objects will not identify as associated with a database.
        /// </summary>
        public override void Delete()
        {
            // Every companion file sits beside the .inf file with the same base path and a
            // different extension, so the base path is computed once from PhysicalPath with
            // ChangeExtension(null) and each file name is built from it. Index files use the
            // three-digit file number, e.g. file number 7 gives "<base>.007". Each delete is
            // preceded by an existence check, so files that were never created are skipped without
            // error.
            var basePath = ioAdapter.GetFileInfo(PhysicalPath).ChangeExtension(null);
            foreach (IndexInfo index in IndexList)
            {
                var indexFile = String.Format("{0}.{1:000}", basePath, index.FileNumber);
                if (ioAdapter.FileExists(indexFile))
                {
                    ioAdapter.DeleteFile(indexFile);
                }
            }

            var indexCountFile = String.Format("{0}.cnt", basePath);
            if (ioAdapter.FileExists(indexCountFile))
            {
                ioAdapter.DeleteFile(indexCountFile);
            }

            var lockFile = String.Format("{0}.lck", basePath);
            if (ioAdapter.FileExists(lockFile))
            {
                ioAdapter.DeleteFile(lockFile);
            }

            var cbfFile = String.Format("{0}.cbf", basePath);
            if (ioAdapter.FileExists(cbfFile))
            {
                ioAdapter.DeleteFile(cbfFile);
            }

            // The .inf file itself is removed after the index, count, lock and .cbf files have
            // been handled.
            if (ioAdapter.FileExists(PhysicalPath))
            {
                ioAdapter.DeleteFile(PhysicalPath);
            }

            // A directory named like the base path is removed last, with its whole contents,
            // because Delete(true) is recursive.
            var directoryInfoAdapter = ioAdapter.CreateDirectoryInfo(basePath);
            if (directoryInfoAdapter.Exists)
            {
                directoryInfoAdapter.Delete(true);
            }
        }

        /// <summary>
        /// Looks up a field by tag in the base collection only, after trimming; the tag must not be
        /// null because Trim is called on it. Unlike FindFieldInfo there is no priref fallback.
        /// </summary>
        [IgnoreDataMember]
        public IFieldInfo this[string tag]
        {
            get
            {
                tag = tag.Trim();
                return FieldInfoCollection[tag];
            }
        }

        /// <summary>
        /// Trims the tag and delegates to GetByLinkRef, so the current dataset is searched before
        /// the base collection.
        /// </summary>
        public IFieldInfo FindLinkRefTag(string tag)
        {
            tag = tag.Trim();
            return GetByLinkRef(tag);
        }


        /// <summary>
        /// Merge-tag lookup that trims the tag and searches only the base collection, never the
        /// current dataset.
        /// </summary>
        public IFieldInfo FindMergeTag(string tag)
        {
            tag = tag.Trim();
            return FieldInfoCollection.GetByMergeTag(tag);
        }

        /// <summary>
        /// Searches by name in the given collection or, when none is passed, in the base
        /// collection; a null or empty name skips the search. When nothing is found the result
        /// comes from PrirefFieldInfo, which returns null unless the name is "priref" or "%0"; for
        /// those it creates the priref field in the base collection if missing and returns it.
        /// Example: GetFieldByName("priref") on a database without such a field adds a field with
        /// tag "%0" and returns it.
        /// </summary>
        public IFieldInfo GetFieldByName(string fieldName, IFieldInfoCollection collection = null)
        {
            var fieldCollection = collection ?? FieldInfoCollection;

            IFieldInfo fieldInfo = null;
            if (!string.IsNullOrEmpty(fieldName))
            {
                fieldName = fieldName.Trim();
                fieldInfo = fieldCollection.GetByName(fieldName);
            }
            return fieldInfo ?? PrirefFieldInfo(fieldName);
        }

        /// <summary>
        /// Same search and priref fallback as the overload above, but names are matched in the
        /// given language and only the base collection is searched.
        /// </summary>
        public IFieldInfo GetFieldByName(string fieldName, LanguageType language)
        {
            IFieldInfo fieldInfo = null;
            if (!string.IsNullOrEmpty(fieldName))
            {
                fieldName = fieldName.Trim();
                fieldInfo = FieldInfoCollection.GetByName(fieldName, language);
            }
            return fieldInfo ?? PrirefFieldInfo(fieldName);
        }

        /// <summary>
        /// The current dataset's collection wins; the base collection is searched only when no
        /// dataset is selected or the dataset has no field with that link reference. The tag is
        /// used as given, without trimming.
        /// </summary>
        public IFieldInfo GetByLinkRef(string tag)
        {
            var fieldInfo = CurrentDatasetInfo?.FieldInfoCollection.GetByLinkRef(tag);
            return fieldInfo ?? FieldInfoCollection.GetByLinkRef(tag);
        }

        // Fields
        private string version;
        /// <summary>
        /// Empty strings, zeros and AccessType.Full are the values DatabaseInfoWriter treats as
        /// unset when it shortens the record; the other initial values below, such as 512 and
        /// PelnemexFileShareStorage, only remain in effect when the record read from the file ends
        /// before their element.
        /// </summary>
        private string baseName;
        private AuthorizationType authorizationType;
        private short localeID;
        /// <summary>
        /// Cache behind NormalizationCultureInfo; LocaleID clears it so that the next read rebuilds
        /// it from the new locale.
        /// </summary>
        private CultureInfo normalizationCultureInfo;
        private bool enableLeftTruncation;
        private EncryptionType encryption;
        private short sortId;
        private bool includeInFulltextIndex;
        private short journalType;
        private RecordOwnerType ownerType;
        private short storeModificationHistory;
        /// <summary>
        /// Backing store of FieldInfoCollection, built lazily there from baseName.
        /// </summary>
        private FieldInfoCollection fieldList;
        private string beforeStorageAdapl = string.Empty;
        private string imageDatabase = string.Empty;
        private string magicString = string.Empty;
        private string authorizationUserTag = string.Empty;
        private int minimumRecordSize = 512;
        private string loggingFileName = string.Empty;
        private string afterRetrievalAdapl = string.Empty;
        private DataSourceType dataSourceType = DataSourceType.PelnemexFileShareStorage;
        private string copyRecordAdapl = string.Empty;
        private string beforeInputAdapl = string.Empty;
        private string beforeEditAdapl = string.Empty;
        private string fieldAdapl = string.Empty;
        private string dsnName = string.Empty;
        private string externalTableName = string.Empty;
        private string userId = string.Empty;
        private string password = string.Empty;
        private AccessType authorizationDefaultAccess = AccessType.Full;
        private string authorizationRightsTag = string.Empty;
        private string recordOwnerTag = string.Empty;
        private string serverName = string.Empty;
        private string thesaurusTermStatusTag = string.Empty;
        private string decimalSeparator = string.Empty;
        private string recordTypeTag = string.Empty;
        /// <summary>
        /// The two cultures DecimalCultureInfo chooses between: fr-FR formats numbers with a comma
        /// as decimal separator and en-US with a point.
        /// </summary>
        private readonly CultureInfo euroCultureInfo = new CultureInfo("fr-FR");
        private readonly CultureInfo usCultureInfo = new CultureInfo("en-US");

        // Properties
        [DataMember]
        public string BaseName
        {
            get
            {
                return baseName;
            }
            set
            {
                // Every setter in this group follows one pattern: only a real change marks the
                // object as changed and raises elementCount to at least the element id of its
                // setting, so DatabaseInfoWriter includes that setting and every lower one in the
                // next save. Math.Max keeps a larger count already in place; with elementCount 17,
                // setting ImageDatabase leaves it at 17, while setting ServerName raises it to 36.
                // Setters never lower the count; only DatabaseInfoWriter does.
                if (baseName != value)
                {
                    baseName = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 1);     // The Element Id of the BaseName
                }
            }
        }

        [DataMember]
        public string BeforeStorageAdapl
        {
            get
            {
                return beforeStorageAdapl;
            }
            set
            {
                if (value != beforeStorageAdapl)
                {
                    elementCount = Math.Max(elementCount, 5);     // The Element Id of the BeforeStorageAdapl
                    beforeStorageAdapl = value;
                    OnObjectChanged(this);
                }
            }
        }

        [DataMember]
        public string ImageDatabase
        {
            get
            {
                return imageDatabase;
            }
            set
            {
                if (value != imageDatabase)
                {
                    elementCount = Math.Max(elementCount, 6);     // The Element Id of the ImageDatabase
                    imageDatabase = value;
                    OnObjectChanged(this);
                }
            }
        }

        [DataMember]
        public string MagicString
        {
            get
            {
                return magicString;
            }
            set
            {
                if (magicString != value)
                {
                    elementCount = Math.Max(elementCount, 7);     // The Element Id of the MagicString
                    magicString = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Stored as two values: element 8 holds a flag that is 0 only for None and element 9 holds
        /// the kind code, so raising elementCount to 9 makes sure both are written together.
        /// </summary>
        [DataMember]
        public AuthorizationType AuthorizationType
        {
            get
            {
                return authorizationType;
            }
            set
            {
                if (authorizationType != value)
                {
                    elementCount = Math.Max(elementCount, 9);     // The Element Id of the AuthorizationType
                    authorizationType = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Tag settings are validated when FieldInfo.EnforceTwoCharacterTags is on: an empty value
        /// or one of exactly two characters passes and anything else throws InvalidDataException
        /// before any state changes. This setter trims first, so " ab " is stored as "ab"; a null
        /// value throws on Trim.
        /// </summary>
        [DataMember]
        public string AuthorizationUserTag
        {
            get
            {
                return authorizationUserTag;
            }
            set
            {
                value = value.Trim();
                if (value != authorizationUserTag)
                {
                    if (FieldInfo.EnforceTwoCharacterTags && value.Length != 0 && value.Length != 2)
                    {
                        throw new InvalidDataException();
                    }
                    OnObjectChanged(this);
                    authorizationUserTag = value;
                    elementCount = Math.Max(elementCount, 10);    // The Element Id of the AuthorizationUserTag
                }
            }
        }

        /// <summary>
        /// The default of 512 stays in effect when a loaded record ends before element 12.
        /// </summary>
        [DataMember]
        public int MinimumRecordSize
        {
            get
            {
                return minimumRecordSize;
            }
            set
            {
                if (minimumRecordSize != value)
                {
                    OnObjectChanged(this);
                    minimumRecordSize = value;
                    elementCount = Math.Max(elementCount, 12);    // The Element Id of the MinimumRecordSize
                }
            }
        }

        [DataMember]
        public string LoggingFileName
        {
            get
            {
                return loggingFileName;
            }
            set
            {
                if (loggingFileName != value)
                {
                    loggingFileName = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 13);    // The Element Id of the LoggingFileName
                }
            }
        }

        /// <summary>
        /// A locale change also flags reindexing and discards the cached normalization culture,
        /// because NormalizationCultureInfo is derived from localeID.
        /// </summary>
        [DataMember]
        public short LocaleID
        {
            get
            {
                return localeID;
            }
            set
            {
                if (localeID != value)
                {
                    localeID = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 17);    // The Element Id of the LocaleID
                    ReindexingRequired = true;
                    normalizationCultureInfo = null;
                }
            }
        }

        /// <summary>
        /// Built on first read from the numeric locale id with the CultureInfo(int) constructor and
        /// then kept until LocaleID changes; an id the platform does not know makes this getter
        /// throw CultureNotFoundException.
        /// </summary>
        [IgnoreDataMember]
        public CultureInfo NormalizationCultureInfo
        {
            get
            {
                if (normalizationCultureInfo == null)
                {
                    normalizationCultureInfo = new CultureInfo(localeID);
                }
                return normalizationCultureInfo;
            }
        }

        [DataMember]
        public string AfterRetrievalAdapl
        {
            get
            {
                return afterRetrievalAdapl;
            }
            set
            {
                if (afterRetrievalAdapl != value)
                {
                    afterRetrievalAdapl = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 18);    // The Element Id of the AfterRetrievalAdapl
                }
            }
        }

        /// <summary>
        /// Reader uses this value to decide whether each index gets a physical file path beside the
        /// .inf file; that only happens for PelnemexFileShareStorage.
        /// </summary>
        [DataMember]
        public DataSourceType DataSourceType
        {
            get
            {
                return dataSourceType;
            }
            set
            {
                if (dataSourceType != value)
                {
                    dataSourceType = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 19);    // The Element Id of the DataSourceType
                }
            }
        }

        [DataMember]
        public string CopyRecordAdapl
        {
            get
            {
                return copyRecordAdapl;
            }
            set
            {
                if (copyRecordAdapl != value)
                {
                    copyRecordAdapl = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 20);    // The Element Id of the CopyRecordAdapl
                }
            }
        }

        /// <summary>
        /// Changing left truncation also sets ReindexingRequired, like a locale change.
        /// </summary>
        [DataMember]
        public bool EnableLeftTruncation
        {
            get
            {
                return enableLeftTruncation;
            }
            set
            {
                if (enableLeftTruncation != value)
                {
                    enableLeftTruncation = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 21);    // The Element Id of the EnableLeftTruncation
                    ReindexingRequired = true;
                }
            }
        }

        [DataMember]
        public string BeforeInputAdapl
        {
            get
            {
                return beforeInputAdapl;
            }
            set
            {
                if (beforeInputAdapl != value)
                {
                    beforeInputAdapl = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 22);    // The Element Id of the BeforeInputAdapl
                }
            }
        }

        [DataMember]
        public string BeforeEditAdapl
        {
            get
            {
                return beforeEditAdapl;
            }
            set
            {
                if (beforeEditAdapl != value)
                {
                    beforeEditAdapl = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 23);    // The Element Id of the BeforeEditAdapl
                }
            }
        }

        [DataMember]
        public string FieldAdapl
        {
            get
            {
                return fieldAdapl;
            }
            set
            {
                if (fieldAdapl != value)
                {
                    OnObjectChanged(this);
                    fieldAdapl = value;
                    elementCount = Math.Max(elementCount, 24);    // The Element Id of the FieldAdapl
                }
            }
        }

        [DataMember]
        public string DsnName
        {
            get
            {
                return dsnName;
            }
            set
            {
                if (dsnName != value)
                {
                    dsnName = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 25);    // The Element Id of the DsnName
                }
            }
        }

        [DataMember]
        public string ExternalTableName
        {
            get
            {
                return externalTableName;
            }
            set
            {
                if (externalTableName != value)
                {
                    externalTableName = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 26);    // The Element Id of the ExternalTableName
                }
            }
        }

        [DataMember]
        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                if (userId != value)
                {
                    userId = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 29);    // The Element Id of the UserId
                }
            }
        }

        [DataMember]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password != value)
                {
                    password = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 30);    // The Element Id of the Password
                }
            }
        }

        [DataMember]
        public EncryptionType Encryption
        {
            get
            {
                return encryption;
            }
            set
            {
                if (encryption != value)
                {
                    encryption = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 31);    // The Element Id of the Encryption
                }
            }
        }

        [DataMember]
        public short SortId
        {
            get
            {
                return sortId;
            }
            set
            {
                if (sortId != value)
                {
                    sortId = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 32);    // The Element Id of the SortId
                }
            }
        }

        [DataMember]
        public AccessType AuthorizationDefaultAccess
        {
            get
            {
                return authorizationDefaultAccess;
            }
            set
            {
                if (authorizationDefaultAccess != value)
                {
                    authorizationDefaultAccess = value;
                    OnObjectChanged(this);
                    elementCount = Math.Max(elementCount, 33);    // The Element Id of the AuthorizationDefaultAccess
                }
            }
        }

        /// <summary>
        /// Same two-character rule as AuthorizationUserTag, but the value is not trimmed and must
        /// not be null because its Length is read.
        /// </summary>
        [DataMember]
        public string AuthorizationRightsTag
        {
            get
            {
                return authorizationRightsTag;
            }
            set
            {
                if (value != authorizationRightsTag)
                {
                    if (FieldInfo.EnforceTwoCharacterTags && value.Length != 0 && value.Length != 2)
                    {
                        throw new InvalidDataException();
                    }
                    OnObjectChanged(this);
                    authorizationRightsTag = value;
                    elementCount = Math.Max(elementCount, 34);    // The Element Id of the AuthorizationRightsTag
                }
            }
        }

        /// <summary>
        /// Same validation as AuthorizationRightsTag, without trimming.
        /// </summary>
        [DataMember]
        public string RecordOwnerTag
        {
            get
            {
                return recordOwnerTag;
            }
            set
            {
                if (value != recordOwnerTag)
                {
                    if (FieldInfo.EnforceTwoCharacterTags && value.Length != 0 && value.Length != 2)
                    {
                        throw new InvalidDataException();
                    }
                    OnObjectChanged(this);
                    recordOwnerTag = value;
                    elementCount = Math.Max(elementCount, 35);    // The Element Id of the RecordOwnerTag
                }
            }
        }

        [DataMember]
        public string ServerName
        {
            get
            {
                return serverName;
            }
            set
            {
                if (serverName != value)
                {
                    serverName = value;
                    elementCount = Math.Max(elementCount, 36);    // The Element Id of the ServerName
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Same validation as AuthorizationRightsTag; here the new value is stored before the
        /// change notification is raised.
        /// </summary>
        [DataMember]
        public string ThesaurusTermStatusTag
        {
            get
            {
                return thesaurusTermStatusTag;
            }
            set
            {
                if (value != thesaurusTermStatusTag)
                {
                    if (FieldInfo.EnforceTwoCharacterTags && value.Length != 0 && value.Length != 2)
                    {
                        throw new InvalidDataException();
                    }
                    thesaurusTermStatusTag = value;
                    elementCount = Math.Max(elementCount, 37);    // The Element Id of the ThesaurusTermStatusTag
                    OnObjectChanged(this);
                }
            }
        }

        [DataMember]
        public bool IncludeInFulltextIndex
        {
            get
            {
                return includeInFulltextIndex;
            }

            set
            {
                if (value != includeInFulltextIndex)
                {
                    includeInFulltextIndex = value;
                    elementCount = Math.Max(elementCount, 38);    // The Element Id of the IncludeInFulltextIndex
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Used for backwards compatibility
        /// </summary>
        [DataMember]
        public string DecimalSeparator
        {
            get
            {
                return decimalSeparator;
            }
            set
            {
                if (decimalSeparator != value)
                {
                    decimalSeparator = value;
                    elementCount = Math.Max(elementCount, 39);    // The Element Id of the DecimalSeparator
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Exposed as int but stored as short: Convert.ToInt16 throws OverflowException for values
        /// outside -32768..32767, and the field is then left unchanged. The comparison with the old
        /// value is done on the int, so assigning the value already stored does nothing.
        /// </summary>
        [DataMember]
        public int JournalType
        {
            get
            {
                return journalType;
            }
            set
            {
                if (value != journalType)
                {
                    journalType = Convert.ToInt16(value);
                    elementCount = Math.Max(elementCount, 42);    // The Element Id of the JournalType
                    OnObjectChanged(this);
                }
            }
        }

        [DataMember]
        public RecordOwnerType OwnerType
        {
            get
            {
                return ownerType;
            }
            set
            {
                if (value != ownerType)
                {
                    ownerType = value;
                    elementCount = Math.Max(elementCount, 43);    // The Element Id of the OwnerType
                    OnObjectChanged(this);
                }
            }
        }

        [DataMember]
        public short StoreModificationHistory
        {
            get
            {
                return storeModificationHistory;
            }
            set
            {
                if (value != storeModificationHistory)
                {
                    storeModificationHistory = value;
                    elementCount = Math.Max(elementCount, 44);    // The Element Id of the StoreModificationHistory
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Raised from the RecordTypeTag setter after the new value is stored and before the change
        /// notification; the field-targeted NonSerialized attribute keeps subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler RecordTypeTagChanged;

        [DataMember]
        public string RecordTypeTag
        {
            get
            {
                return recordTypeTag;
            }
            set
            {
                if (value != recordTypeTag)
                {
                    recordTypeTag = value;
                    RecordTypeTagChanged?.Invoke(this, EventArgs.Empty);
                    elementCount = Math.Max(elementCount, 46);    // The Element Id of the RecordTypeTag
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Filled by Reader from DefaultRecordType records and written back by Writer; the property
        /// exposes the list itself, so callers change its contents rather than replace it.
        /// </summary>
        readonly IAccessInfoList defaultRecordTypes = new AccessInfoList();

        public IAccessInfoList DefaultRecordTypes
        {
            get { return defaultRecordTypes; }
        }

        /// <summary>
        /// Used for documents stored in extended formats,
        /// </summary>
        [IgnoreDataMember]
        public CultureInfo DecimalCultureInfo
        {
            // Any separator other than "," selects the en-US culture, including the empty default.
            get
            {
                return decimalSeparator == "," ? euroCultureInfo : usCultureInfo;
            }
        }

        /// <summary>
        /// Converts between an enumeration field's neutral values and their texts, with the field
        /// found by FindFieldFromDictionary. A negative language means reverse lookup: a text equal
        /// to a trimmed translation returns that value's neutral value, and a text equal to a
        /// neutral value is returned as it is. A language of zero or more maps a neutral value to
        /// its description in that LanguageType. Empty text, an unknown field, a non-enumeration
        /// field or no match gives an empty string. Example: with neutral "y" translated as "Yes",
        /// EnumValue("Yes", tag, -1) returns "y".
        /// </summary>
        public string EnumValue(string text, string tag, int language)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var fieldInfo = FindFieldFromDictionary(tag);
            if (fieldInfo == null || !fieldInfo.IsEnumeration) { return string.Empty; }

            foreach (var enumerationValueInfo in fieldInfo.EnumerationValueList)
            {
                // Values are tried in list order and the first one matching either by translation
                // or by neutral value wins; the input text itself is compared untrimmed.
                if (language < 0)
                {
                    if (enumerationValueInfo.TextList.Any(languageText => languageText.Text.Trim() == text))
                    {
                        return enumerationValueInfo.NeutralValue;
                    }
                    if (enumerationValueInfo.NeutralValue == text)
                    {
                        return text;
                    }
                }
                else
                {
                    if (enumerationValueInfo.NeutralValue == text)
                    {
                        return enumerationValueInfo.GetDescription((LanguageType)language);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Filled from DefaultPointerFileRole records; Writer stamps that object type on each entry
        /// when saving.
        /// </summary>
        AccessInfoList defaultPointerFileAccessList = new AccessInfoList();

        [DataMember]
        public AccessInfoList DefaultPointerFileAccessList
        {
            get { return defaultPointerFileAccessList; }
            private set { defaultPointerFileAccessList = value; }
        }

        /// <summary>
        /// Filled from CandidateTermAccessRole records; Writer stamps that object type on each
        /// entry when saving.
        /// </summary>
        AccessInfoList candidateTermAccessList = new AccessInfoList();

        [DataMember]
        public AccessInfoList CandidateTermAccessList
        {
            get { return candidateTermAccessList; }
            private set { candidateTermAccessList = value; }
        }

        // Dataset list members
        IDatasetCollection datasetList = new DatasetCollection();
        
        /// <summary>
        /// The setter replaces the list as it is, without wiring change callbacks or raising a
        /// change notification; Clone uses it to install a fresh list.
        /// </summary>
        [DataMember]
        public IDatasetCollection DatasetList
        {
            get 
            { 
                return datasetList; 
            }
            set 
            { 
                datasetList = value; 
            }
        }

        public void RemoveDataset(DatasetInfo datasetInfo)
        {
            datasetList.Remove(datasetInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// An index at or past the end appends, so index 10 on a list of 3 adds at position 3;
        /// otherwise the dataset goes in at index. Its ObjectChanged callback is then pointed at
        /// this object so later edits to the dataset mark the database as changed.
        /// </summary>
        public void InsertDataset(DatasetInfo datasetInfo, int index)
        {
            if (datasetList.Count <= index)
            {
                datasetList.Add(datasetInfo);
            }
            else
            {
                datasetList.Insert(index, datasetInfo);
            }
            OnObjectChanged(this);
            datasetInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
        }

        /// <summary>
        /// Append form of InsertDataset with the same callback wiring.
        /// </summary>
        public void AppendDataset(DatasetInfo datasetInfo)
        {
            datasetList.Add(datasetInfo);
            OnObjectChanged(this);
            datasetInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
        }

        // Internal link section
        IInternalLinkCollection internalLinkList = new InternalLinkCollection();

        [DataMember]
        public IInternalLinkCollection InternalLinkList
        {
            get 
            { 
                return internalLinkList; 
            }
            set 
            { 
                internalLinkList = value; 
            }
        }

        public void RemoveInternalLink(InternalLinkInfo internalLinkInfo)
        {
            internalLinkList.Remove(internalLinkInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// An index at or past the end appends; otherwise the link is placed at index + 1, after
        /// the link currently at index. Example with 3 links: index 0 inserts at position 1, and
        /// index 2 inserts at position 3, which is the end.
        /// </summary>
        public void InsertInternalLink(InternalLinkInfo internalLinkInfo, int index)
        {
            if (internalLinkList.Count <= index)
            {
                internalLinkList.Add(internalLinkInfo);
            }
            else
            {
                internalLinkList.Insert(index + 1, internalLinkInfo);
            }
            OnObjectChanged(this);
        }

        public void AppendInternalLink(InternalLinkInfo internalLinkInfo)
        {
            internalLinkList.Add(internalLinkInfo);
            OnObjectChanged(this);
        }

        // Feedback database section
        IFeedBackDatabaseCollection feedbackLinkList = new FeedBackDatabaseCollection();

        /// <summary>
        /// Like DatasetList, the setter replaces the collection without any wiring or notification.
        /// </summary>
        [DataMember]
        public IFeedBackDatabaseCollection FeedBackLinkList
        {
            get 
            { 
                return feedbackLinkList; 
            }
            set 
            { 
                feedbackLinkList = value; 
            }
        }
        // Field list section
        [DataMember]
        public IFieldInfoCollection FieldInfoCollection
        {
            // The base collection is created on first access with the current baseName; reading
            // this property before BaseName is set builds it with a null name, and later changes
            // to BaseName do not reach it.
            get
            {
                if (fieldList == null)
                {
                    fieldList = new FieldInfoCollection(baseName);
                }
                return fieldList;
            }
            // A value that is not a FieldInfoCollection is stored as null, and the getter then
            // builds a new empty collection.
            private set
            {
                fieldList = value as FieldInfoCollection;
            }
        }

        /// <summary>
        /// Produces a name not yet taken: it tries "New_&lt;base&gt;_field" and then appends _1, _2
        /// and so on until FindFieldByNameFromDictionary finds nothing. Example with baseName
        /// "books" and fields named "New_books_field" and "New_books_field_1": the loop tries _1
        /// and stops at "New_books_field_2". Only the invariant name is set before AddField
        /// attaches the field to this database.
        /// </summary>
        public FieldInfo CreateField()
        {
            string name = string.Format("New_{0}_field", baseName);
            var count = 1;
            while (FindFieldByNameFromDictionary(name) != null)
            {
                name = string.Format("New_{0}_field_{1}", baseName, count++);
            }
            var fieldInfo = new FieldInfo
                {
                    InvariantName = name,
                };
            AddField(fieldInfo);
            return fieldInfo;
        }

        /// <summary>
        /// Returns null for a blank tag and the existing field for a tag already present, so
        /// calling it twice with "ab" creates one field. A new field gets the text
        /// "&lt;baseName&gt;_&lt;tag&gt;", e.g. "books_ab", in one TextList slot per LanguageType
        /// value, so TextList must have at least that many entries. The tag is trimmed first and
        /// must not be null.
        /// </summary>
        public IFieldInfo CreateField(string tag)
        {
            tag = tag.Trim();
            if (!string.IsNullOrWhiteSpace(tag))
            {
                if (!FieldExists(tag))
                {
                    IFieldInfo fieldInfo = new FieldInfo
                    {
                        Tag = tag,
                    };
                    for (var i = 0; i < Enum.GetValues(typeof(LanguageType)).Length; i++)
                    {
                        fieldInfo.TextList[i].Text = string.Format("{0}{1}{2}", baseName, '_', tag);
                    }
                    AddField(fieldInfo);
                    return fieldInfo;
                }
                return FindFieldInfo(tag);
            }
            return null;
        }

        /// <summary>
        /// Sets the field's change callback and its DatabaseInfo back-reference, then adds it to
        /// the base collection, never to a dataset's, and marks this object as changed.
        /// </summary>
        public void AddField(IFieldInfo fieldInfo)
        {
            fieldInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
            fieldInfo.DatabaseInfo = this;
            FieldInfoCollection.Add(fieldInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// Builds a field from type, tag, name and length and passes it through AddField; unlike
        /// CreateField(string) it neither trims the tag nor checks for an existing field with that
        /// tag.
        /// </summary>
        public void AddField(FieldTypeEnum fieldType, string tag, string fieldName, int length)
        {
            FieldInfo fieldInfo = new FieldInfo
            {
                Type = fieldType,
                Tag = tag,
                InvariantName = fieldName,
                Length = length,
            };
            AddField(fieldInfo);
        }
        /// <summary>
        /// The new link starts empty, is appended at the end and reports its changes to this
        /// database.
        /// </summary>
        public InternalLinkInfo CreateInternalLink()
        {
            InternalLinkInfo internalLinkInfo = new InternalLinkInfo();
            internalLinkInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
            internalLinkList.Add(internalLinkInfo);
            OnObjectChanged(this);
            return internalLinkInfo;
        }

        /// <summary>
        /// Builds the feedback entry with this database and the same IO adapter, appends it and
        /// wires its change callback.
        /// </summary>
        public FeedbackDatabaseInfo CreateFeedbackDatabase()
        {
            FeedbackDatabaseInfo feedbackDatabaseInfo = new FeedbackDatabaseInfo(this, ioAdapter);
            feedbackDatabaseInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
            feedbackLinkList.Add(feedbackDatabaseInfo);
            OnObjectChanged(this);
            return feedbackDatabaseInfo;
        }

        // Index list members
        IIndexCollection indexList = new IndexCollection();

        /// <summary>
        /// The setter replaces the list as it is; a tag cache already built by FindIndexByIndexTag
        /// keeps its old entries.
        /// </summary>
        [DataMember]
        public IIndexCollection IndexList
        {
            get 
            { 
                return indexList; 
            }
            set 
            { 
                indexList = value; 
            }
        }

        /// <summary>
        /// Lowest available free index number.
        /// </summary>
        private short GetNewIndexNumber()
        {
            // Finds the lowest non-negative file number not used by any index by testing 0, 1, 2
            // and so on in turn; fileNumber2 goes back to -1 whenever the candidate is taken,
            // which keeps the loop running. Example: with indexes numbered 0, 1 and 3, candidates
            // 0 and 1 are rejected and 2 is returned. The wordlist index's fixed 999 is skipped
            // the same way once reached. Every entry of indexList must be an IndexInfo because of
            // the cast in the foreach.
            var fileNumber1 = (short)-1;
            var fileNumber2 = (short)-1;
            while (fileNumber2 == -1)
            {
                fileNumber1++;
                fileNumber2 = fileNumber1;
                foreach (IndexInfo indexInfo in indexList)
                {
                    if (indexInfo.FileNumber == fileNumber2)
                    {
                        fileNumber2 = (short)-1;
                        break;
                    }
                }
            }
            return fileNumber2;
        }

        // Dataset methods
        public DatasetInfo NewDataset()
        {
            // The new dataset gets a default name and limits and reports changes to this object,
            // but it is not added to DatasetList; InsertDataset or AppendDataset does that.
            DatasetInfo datasetInfo = new DatasetInfo
            {
                Name = "NewDataset",
                LowerLimit = 1,
                UpperLimit = 2147483646,
                ObjectChanged = DatabaseInfo_ObjectChanged
            };
            return datasetInfo;
        }

        // Methods
        public IndexInfo NewIndex(DatabaseInfo databaseInfo)
        {
            // Defaults to a text index.
            return NewIndex(databaseInfo, IndexType.Text);
        }

        /// <summary>
        /// Creates an index bound to databaseInfo, gives it the lowest free file number of this
        /// object's list and a name built from that number, e.g. file number 2 gives "Index002".
        /// Integer indexes get key size 11 and block size 512, every other type 64 and 4096. The
        /// index starts with the single tag "??", is marked for rebuilding, checked against
        /// databaseInfo, added to this object's list and wired for change notification. The number
        /// and the list come from this object even when databaseInfo is another one.
        /// </summary>
        public IndexInfo NewIndex(DatabaseInfo databaseInfo, IndexType indexType)
        {
            if (databaseInfo == null)
            {
                throw new ArgumentNullException("databaseInfo");
            }

            IndexInfo indexInfo = new IndexInfo(databaseInfo)
            {
                FileNumber = GetNewIndexNumber(),
            };
            indexInfo.IndexName = string.Format("Index{0}", indexInfo.FileNumber.ToString("000"));
            indexInfo.LogicalKeyType = indexType;
            if (indexType == IndexType.Integer)
            {
                indexInfo.LogicalKeySize = 11;
                indexInfo.BlockSize = 512;
            }
            else
            {
                indexInfo.LogicalKeySize = 64;
                indexInfo.BlockSize = 4096;
            }
            indexInfo.ReIndexRequired = true;
            indexInfo.Add(new IndexTag("??"));
            indexInfo.CheckIndexType(databaseInfo);
            indexList.Add(indexInfo);
            indexInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
            OnObjectChanged(this);
            return indexInfo;
        }

        /// <summary>
        /// Adds the index named by WordListIndexName with the fixed file number 999, key sizes 64,
        /// block size 2048, one empty index tag and the rebuild flag; nothing here checks whether
        /// such an index already exists.
        /// </summary>
        public IndexInfo CreateWordlistIndex(DatabaseInfo databaseInfo)
        {
            if (databaseInfo == null)
            {
                throw new ArgumentNullException();
            }

            var indexInfo = new IndexInfo(databaseInfo)
                                {
                                    FileNumber = 999,
                                    IndexName = WordListIndexName,
                                    LogicalKeySize = 64,
                                    PhysicalKeySize = 64,
                                    BlockSize = 2048,
                                    ReIndexRequired = true
                                };
            indexInfo.Add(new IndexTag());

            indexList.Add(indexInfo);
            OnObjectChanged(this);
            return indexInfo;
        }

        /// <summary>
        /// Copies the key, block and uniqueness settings, the domain tag, the name and the index
        /// tags (as new IndexTag objects with the same text) into a new index owned by this
        /// database, marks it for rebuilding and gives it the lowest free file number, so the copy
        /// never shares an index file with its source.
        /// </summary>
        private IndexInfo CopyIndex(IndexInfo indexInfo)
        {
            IndexInfo copy = new IndexInfo(this);
            copy.DomainNameTag = indexInfo.DomainNameTag;
            copy.IndexName = indexInfo.IndexName;
            foreach (IndexTag indexTag in indexInfo.IndexTags)
            {
                copy.Add(new IndexTag(indexTag.Text));
            }
            copy.LogicalKeyType = indexInfo.LogicalKeyType;
            copy.UniqueKeys = indexInfo.UniqueKeys;
            copy.LogicalKeySize = indexInfo.LogicalKeySize;
            copy.LogicalKeyType = indexInfo.LogicalKeyType;
            copy.IndexFirstOccOnly = indexInfo.IndexFirstOccOnly;
            copy.BlockSize = indexInfo.BlockSize;
            copy.FileNumber = -1;
            copy.ReIndexRequired = true;
            copy.PhysicalKeySize = indexInfo.PhysicalKeySize;
            copy.PhysicalKeyType = indexInfo.PhysicalKeyType;
            copy.FileNumber = GetNewIndexNumber();
            return copy;
        }

        /// <summary>
        /// Adds a copy, not the argument, and returns that copy; the database as a whole is also
        /// flagged for reindexing.
        /// </summary>
        public IndexInfo AppendIndex(IndexInfo indexInfo)
        {
            IndexInfo copy = CopyIndex(indexInfo);
            if (copy != null)
            {
                IndexList.Add(copy);
                ReindexingRequired = true;
                OnObjectChanged(this);
            }
            return copy;
        }

        /// <summary>
        /// Same as AppendIndex, but the copy goes in at index through IndexList.Insert.
        /// </summary>
        public IndexInfo InsertIndex(IndexInfo indexInfo, int index)
        {
            IndexInfo copy = CopyIndex(indexInfo);
            if (copy != null)
            {
                IndexList.Insert(index, copy);
                ReindexingRequired = true;
                OnObjectChanged(this);
            }
            return copy;
        }

        /// <summary>
        /// Fixed at Int32; nothing in this class changes it.
        /// </summary>
        readonly AddressSpace addressSpace = AddressSpace.Int32;

        public AddressSpace AddressSpace
        {
            get { return addressSpace; }
        }

        /// <summary>
        /// Decodes the top-level settings record. A setting with element id k is present only when
        /// elementCount is at least k, which is why each test reads "elementCount &gt; k - 1"; ids
        /// with no test here (2 to 4, 11, 14 to 16, 27, 28, 40, 41 and 45) take no bytes. The
        /// values are positional, so this order must match DatabaseInfoWriter exactly. Example:
        /// elementCount 13 yields baseName, the strings for ids 5 to 7, the two authorization
        /// shorts, authorizationUserTag, minimumRecordSize and loggingFileName, and leaves every
        /// later setting at its initial value.
        /// </summary>
        void DatabaseInfoReader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            if (elementCount > 0)
            {
                baseName = PelnemexFileIO.StringReader(binaryReader, characterSet);
                // The base name also becomes the object's pelnemexObjectName.
                pelnemexObjectName = baseName;
            }
            if (elementCount > 4) 
                beforeStorageAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 5) 
                imageDatabase = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 6) 
                magicString = PelnemexFileIO.StringReader(binaryReader, characterSet);
            var authorizationEnabled = false;
            if (elementCount > 7) 
                authorizationEnabled = binaryReader.ReadInt16() != 0;
            if (elementCount > 8)
            {
                // The code is always read when present, but it only selects Functional, User or
                // Group when the flag before it was non-zero; a zero flag, or an unknown code,
                // gives None. Example: flag 1 and code 2 give Group, while flag 0 and code 2 give
                // None.
                int authorizationCode = binaryReader.ReadInt16();
                if (authorizationEnabled)
                {
                    switch (authorizationCode)
                    {
                        case 0:
                            authorizationType = AuthorizationType.Functional;
                            break;
                        case 1:
                            authorizationType = AuthorizationType.User;
                            break;
                        case 2:
                            authorizationType = AuthorizationType.Group;
                            break;
                        default:
                            authorizationType = AuthorizationType.None;
                            break;
                    }
                }
                else
                {
                    authorizationType = AuthorizationType.None;
                }
            }
            if (elementCount > 9) 
                authorizationUserTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 11) 
                minimumRecordSize = binaryReader.ReadInt16();
            if (elementCount > 12) 
                loggingFileName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 16) 
                localeID = binaryReader.ReadInt16();
            if (elementCount > 17) 
                afterRetrievalAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 18)
            {
                // A stored value below 1 falls back to PelnemexFileShareStorage; other values are
                // cast to the enum as they are.
                var sourceType = binaryReader.ReadInt16();
                dataSourceType = sourceType >= 1 ? (DataSourceType) sourceType : DataSourceType.PelnemexFileShareStorage;
            }
            if (elementCount > 19) 
                copyRecordAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 20) 
                enableLeftTruncation = binaryReader.ReadInt16() != 0;
            if (elementCount > 21) 
                beforeInputAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 22) 
                beforeEditAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 23) 
                fieldAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 24) 
                dsnName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 25) 
                externalTableName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 28) 
                userId = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 29) 
                password = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 30) 
                encryption = (EncryptionType)binaryReader.ReadInt32();
            if (elementCount > 31) 
                sortId = binaryReader.ReadInt16();
            if (elementCount > 32) 
                authorizationDefaultAccess = (AccessType)binaryReader.ReadInt32();
            if (elementCount > 33) 
                authorizationRightsTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 34) 
                recordOwnerTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 35) 
                serverName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 36) 
                thesaurusTermStatusTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 37) 
                includeInFulltextIndex = binaryReader.ReadInt16() != 0;
            if (elementCount > 38) 
                decimalSeparator = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 41) 
                journalType = binaryReader.ReadInt16();
            if (elementCount > 42) 
                ownerType = (RecordOwnerType)binaryReader.ReadInt16();
            if (elementCount > 43) 
                storeModificationHistory = binaryReader.ReadInt16();
            if (elementCount > 45) 
                recordTypeTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        /// <summary>
        /// Before writing, shrinks elementCount from the end: starting with the newest setting,
        /// while each still holds its unset value the count drops to just below it, and the first
        /// set value ends the chain. Example: with elementCount 46 and every setting from
        /// beforeInputAdapl onward unset, the count ends at 21 and the record stops after
        /// enableLeftTruncation. With serverName set and all later settings unset, the count stops
        /// at 36 and serverName is the last value written. The chain never goes below 21 and never
        /// raises the count.
        /// </summary>
        void DatabaseInfoWriter(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            if (recordTypeTag.Length == 0)
            {
                elementCount = Math.Min(elementCount, 44);
                if (storeModificationHistory == 0)
                {
                    elementCount = Math.Min(elementCount, 43);
                    if ((int)ownerType == 0)
                    {
                        elementCount = Math.Min(elementCount, 42);
                        if (journalType == 0)
                        {
                            elementCount = Math.Min(elementCount, 41);
                            if (decimalSeparator.Length == 0)
                            {
                                elementCount = Math.Min(elementCount, 38);
                                if (!includeInFulltextIndex)
                                {
                                    elementCount = Math.Min(elementCount, 37);
                                    if (thesaurusTermStatusTag.Length == 0)
                                    {
                                        elementCount = Math.Min(elementCount, 36);
                                        if (serverName.Length == 0)
                                        {
                                            elementCount = Math.Min(elementCount, 35);
                                            if (recordOwnerTag.Length == 0)
                                            {
                                                elementCount = Math.Min(elementCount, 34);
                                                if (authorizationRightsTag.Length == 0)
                                                {
                                                    elementCount = Math.Min(elementCount, 33);
                                                    if (authorizationDefaultAccess == AccessType.Full)
                                                    {
                                                        elementCount = Math.Min(elementCount, 32);
                                                        if (sortId == 0)
                                                        {
                                                            elementCount = Math.Min(elementCount, 31);
                                                            if ((int)encryption == 0)
                                                            {
                                                                elementCount = Math.Min(elementCount, 30);
                                                                if (password.Length == 0)
                                                                {
                                                                    elementCount = Math.Min(elementCount, 29);
                                                                    if (userId.Length == 0)
                                                                    {
                                                                        elementCount = Math.Min(elementCount, 28);
                                                                        if (externalTableName.Length == 0)
                                                                        {
                                                                            elementCount = Math.Min(elementCount, 25);
                                                                            if (dsnName.Length == 0)
                                                                            {
                                                                                elementCount = Math.Min(elementCount, 24);
                                                                                if (fieldAdapl.Length == 0)
                                                                                {
                                                                                    elementCount = Math.Min(elementCount, 23);
                                                                                    if (beforeEditAdapl.Length == 0)
                                                                                    {
                                                                                        elementCount = Math.Min(elementCount, 22);
                                                                                        if (beforeInputAdapl.Length == 0)
                                                                                        {
                                                                                            elementCount = Math.Min(
                                                                                                elementCount, 21);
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
            // Record header: the object type and the count, both as shorts, which is what
            // Reader(BinaryReader, CharacterSet) reads before dispatching on the type.
            binaryWriter.Write((short)ObjectType.Database);
            binaryWriter.Write((short)elementCount);
            if (elementCount > 0)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, baseName);
            if (elementCount > 4)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, beforeStorageAdapl);
            if (elementCount > 5)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, imageDatabase);
            if (elementCount > 6)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, magicString);
            // Element 8 stores only whether authorization is on; element 9 stores the kind, with
            // None and Functional both written as 0, so the flag is what tells them apart when
            // read back.
            if (elementCount > 7)
                binaryWriter.Write((short)(authorizationType == AuthorizationType.None ? 0 : 1));
            if (elementCount > 8)
            {
                switch (authorizationType)
                {
                    case AuthorizationType.None:
                        binaryWriter.Write((short)0);
                        break;
                    case AuthorizationType.Functional:
                        binaryWriter.Write((short)0);
                        break;
                    case AuthorizationType.User:
                        binaryWriter.Write((short)1);
                        break;
                    case AuthorizationType.Group:
                        binaryWriter.Write((short)2);
                        break;
                }
            }
            if (elementCount > 9)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authorizationUserTag);
            if (elementCount > 11)
                binaryWriter.Write((short)minimumRecordSize);
            if (elementCount > 12)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, loggingFileName);
            if (elementCount > 16)
                binaryWriter.Write(localeID);
            if (elementCount > 17)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, afterRetrievalAdapl);
            if (elementCount > 18)
                binaryWriter.Write((short)dataSourceType);
            if (elementCount > 19)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, copyRecordAdapl);
            if (elementCount > 20)
                binaryWriter.Write((short)(enableLeftTruncation ? 1 : 0));
            if (elementCount > 21)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, beforeInputAdapl);
            if (elementCount > 22)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, beforeEditAdapl);
            if (elementCount > 23)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, fieldAdapl);
            if (elementCount > 24)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, dsnName);
            if (elementCount > 25)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, externalTableName);
            if (elementCount > 28)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, userId);
            if (elementCount > 29)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, password);
            if (elementCount > 30)
                binaryWriter.Write((int)encryption);
            if (elementCount > 31)
                binaryWriter.Write(sortId);
            if (elementCount > 32)
                binaryWriter.Write((int)authorizationDefaultAccess);
            if (elementCount > 33)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, authorizationRightsTag);
            if (elementCount > 34)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, recordOwnerTag);
            if (elementCount > 35)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, serverName);
            if (elementCount > 36)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, thesaurusTermStatusTag);
            if (elementCount > 37)
                binaryWriter.Write((short)(includeInFulltextIndex ? 1 : 0));
            if (elementCount > 38)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, decimalSeparator);
            if (elementCount > 41)
                binaryWriter.Write(journalType);
            if (elementCount > 42)
                binaryWriter.Write((short)ownerType);
            if (elementCount > 43)
                binaryWriter.Write(storeModificationHistory);
            if (elementCount <= 44) return;
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, recordTypeTag);
        }

        /// <summary>
        /// Loads the whole .inf file into memory first and then parses it from a MemoryStream. The
        /// header is a 6-character version string followed by a short magic number that picks the
        /// character set for every string in the body: ANSI, OEM (DOS) or UTF-8; any other magic
        /// throws InvalidMagicException naming the file. Modified is cleared after the body is
        /// parsed, so loading does not count as an edit.
        /// </summary>
        public override void Reader()
        {
            using (var stream = OpenObject())
            {
                var length = stream.Length;
                var buffer = new byte[length];
                stream.Read(buffer, 0, (int)length);
                using (var memoryStream = new MemoryStream(buffer))
                {
                    // binaryReader is an object field assigned here; it is set back to null once
                    // the using block has disposed of it.
                    using (binaryReader = new BinaryReader(memoryStream))
                    {
                        version = PelnemexFileIO.StringReader(binaryReader, pelnemexFileIoCharacterSet, 6);
                        magic = (MagicNumber)binaryReader.ReadInt16();
                        switch (magic)
                        {
                            case MagicNumber.DatabaseInfoAnsi:
                                pelnemexFileIoCharacterSet = CharacterSet.Ansi;
                                break;
                            case MagicNumber.DatabaseInfoDos:
                                pelnemexFileIoCharacterSet = CharacterSet.Oem;
                                break;
                            case MagicNumber.DatabaseInfoUtf8:
                                pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                                break;
                            default:
                                throw new InvalidMagicException(magic, PhysicalPath);
                        }
                        Reader(binaryReader, pelnemexFileIoCharacterSet);
                        Modified = false;
                    }
                    binaryReader = null;
                }
            }
            // A file stored in a legacy encoding is marked as UTF-8 in magic and CharacterSet only
            // after parsing, because the body had to be decoded with its original character set.
            if (magic != MagicNumber.DatabaseInfoUtf8)
            {
                magic = MagicNumber.DatabaseInfoUtf8;
                CharacterSet = CharacterSet.Utf8;
            }
        }

        /// <summary>
        /// Parses a flat sequence of records until the stream ends; each begins with a short object
        /// type and a short count, and the count is handed to the object built for that record.
        /// Nesting is implied by order rather than stored: child records attach to the most recent
        /// field, dataset, enumeration value, external source or internal link read before them,
        /// and most children are dropped when that owner is missing. An unknown type throws
        /// IllegalObjectException with the record's position and the previous record's type and
        /// count.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            int n = 0;
            int previousCount, lastCount = 0;
            long pos = 0;
            IIndexInfo indexInfo = null;
            IFieldInfo fieldInfo = null;
            IEnumerationValueInfo enumerationValueInfo = null;
            IDatasetInfo datasetInfo = null;
            ExternalSourceInfo externalSourceInfo = null;
            InternalLinkInfo internalLinkInfo = null;
            var type = (ObjectType)(-1);
            var previousType = (ObjectType)(-1);
            while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
            {
                pos = binaryReader.BaseStream.Position;
                previousType = type;
                type = (ObjectType) binaryReader.ReadInt16();
                // previousType and previousCount keep the header of the record before the current
                // one, only for the error raised on an unknown type.
                previousCount = lastCount;
                lastCount = n = binaryReader.ReadInt16();

                switch (type)
                {
                    case ObjectType.Database:
                        elementCount = n;
                        DatabaseInfoReader(binaryReader, characterSet);
                        break;

                    // For file-share storage each index gets a physical path formed like the index
                    // files in Delete, e.g. "<base>.012" for file number 12. dataSourceType comes
                    // from the settings record, so that record must precede the index records, and
                    // Writer emits it first.
                    case ObjectType.Index:
                        indexInfo = new IndexInfo(this){ElementCount = n};
                        indexInfo.Reader(binaryReader, characterSet);
                        if (dataSourceType == DataSourceType.PelnemexFileShareStorage)
                        {
                            indexInfo.PhysicalPath =  string.Format("{0}.{1:000}", 
                                ioAdapter.GetFileInfo(PhysicalPath).ChangeExtension(null), 
                                indexInfo.FileNumber);
                        }
                        indexInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        indexList.Add(indexInfo);
                        indexInfo.CheckIndexType(this);
                        break;

                    // Fields read before the first Dataset record go to the base collection; once
                    // a dataset has been read, every later Field record goes to that dataset's
                    // collection, which is why Writer emits base fields before datasets. The field
                    // also becomes the owner of the text, role, merge, enumeration and
                    // external-source records that follow it.
                    case ObjectType.Field:
                        fieldInfo = new FieldInfo(){DatabaseInfo = this, ElementCount = n};
                        fieldInfo.Reader(binaryReader, characterSet);
                        fieldInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        if (datasetInfo != null)
                        {
                            datasetInfo.FieldInfoCollection.Add(fieldInfo);
               
                        }
                        else
                        {
                            FieldInfoCollection.Add(fieldInfo);
                        }
                        break;

                    // The single-string records below each append one string to the matching list
                    // of the current field, and are read but ignored when no field has been read
                    // yet.
                    case ObjectType.LanguageFieldNames:
                        var fieldText = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        fieldInfo?.AddText(fieldText);
                        break;
                    case ObjectType.FieldRole:
                        var accessInfo = new AccessInfo {ElementCount = n};
                        accessInfo.Reader(binaryReader, characterSet);
                        if (fieldInfo != null)
                        {
                            fieldInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                            fieldInfo.AccessList.Add(accessInfo);
                        }
                        break;
                    case ObjectType.FieldMethodText:
                        var text2 = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        fieldInfo?.AddMethodText(text2);
                        break;
                    case ObjectType.FieldLabelText:
                        var text3 = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        fieldInfo?.AddScreenLabelText(text3);
                        break;
                    case ObjectType.RelationText:
                        var text5 = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        fieldInfo?.AddRelationText(text5);
                        break;
                    case ObjectType.ReverseRelationText:
                        var text6 = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        fieldInfo?.AddReverseRelationText(text6);
                        break;
                    case ObjectType.Defaults:
                        var text4 = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        fieldInfo?.AddDefaultsText(text4);
                        break;
                    // Each enumeration value becomes the owner of the language texts and role
                    // records that follow it.
                    case ObjectType.EnumerationValue:
                        enumerationValueInfo = new EnumerationValueInfo {ElementCount = n};
                        enumerationValueInfo.Reader(binaryReader, characterSet);
                        enumerationValueInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        if (fieldInfo != null)
                        {
                            fieldInfo.EnumerationValueList.Add(enumerationValueInfo);
                        }
                        break;
                    case ObjectType.EnumerationLanguageValue:
                        var text = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        enumerationValueInfo?.AddText(text);
                        break;
                    case ObjectType.MergeTag:
                        var mergeInfo = new MergeInfo {ElementCount = n};
                        mergeInfo.Reader(binaryReader, characterSet);
                        // Merge tags missing either a source or a destination are read, keeping
                        // the stream aligned, but not kept; write-back and merge-list tags below
                        // are kept without that check. Each kept entry reports both its property
                        // changes and its object changes to this database.
                        if (!string.IsNullOrWhiteSpace(mergeInfo.Source) && !string.IsNullOrWhiteSpace(mergeInfo.Destination))
                        {
                            mergeInfo.PropertyChanged += (s, e) => OnObjectChanged(s);
                            mergeInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                            fieldInfo?.MergeTagList.Add(mergeInfo);
                        }
                        break;
                    case ObjectType.WriteBackTag:
                        var writeBackInfo = new MergeInfo {ElementCount = n};
                        writeBackInfo.Reader(binaryReader, characterSet);
                        writeBackInfo.PropertyChanged += (s, e) => OnObjectChanged(s);
                        writeBackInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        fieldInfo?.WriteBackTagList.Add(writeBackInfo);
                        break;
                    case ObjectType.MergeListTag:
                        var sortInfo = new MergeInfo {ElementCount = n};
                        sortInfo.Reader(binaryReader, characterSet);
                        sortInfo.PropertyChanged += (s, e) => OnObjectChanged(s);
                        sortInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        fieldInfo?.MergeListList.Add(sortInfo);
                        break;
                    // A new dataset becomes the owner of the Field and DatasetRole records that
                    // follow it.
                    case ObjectType.Dataset:
                        datasetInfo = new DatasetInfo {ElementCount = n};
                        datasetInfo.Reader(binaryReader, characterSet);
                        datasetInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        datasetList.Add(datasetInfo);
                        break;
                    case ObjectType.DatasetRole:
                        // Role records for datasets, pointer files, record types, candidate terms
                        // and default record types stamp their record type on the AccessInfo,
                        // while FieldRole and EnumerationValueRoleInfo records leave it at its
                        // default.
                        var datasetAccessInfo = new AccessInfo {ElementCount = n, ObjectType = type};
                        datasetAccessInfo.Reader(binaryReader, characterSet);
                        datasetAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        if (datasetInfo != null)
                        {
                            datasetInfo.AccessList.Add(datasetAccessInfo);
                        }
                        break;
                    case ObjectType.DefaultPointerFileRole:
                        var pointerFileAccessInfo = new AccessInfo {ElementCount = n, ObjectType = type};
                        pointerFileAccessInfo.Reader(binaryReader, characterSet);
                        pointerFileAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        defaultPointerFileAccessList.Add(pointerFileAccessInfo);
                        break;
                    case ObjectType.RecordTypeRole:
                        var fieldRecordTypeAccessInfo = new AccessInfo {ElementCount = n, ObjectType = type};
                        fieldRecordTypeAccessInfo.Reader(binaryReader, characterSet);
                        fieldRecordTypeAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        fieldInfo?.RecordTypeRoles.Add(fieldRecordTypeAccessInfo);
                        break;
                    // Each internal link becomes the owner of the LinkControl records that follow
                    // it.
                    case ObjectType.InternalLink:
                        internalLinkInfo = new InternalLinkInfo {ElementCount = n};
                        internalLinkInfo.Reader(binaryReader, characterSet);
                        internalLinkInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        internalLinkList.Add(internalLinkInfo);
                        break;
                    case ObjectType.FeedbackLink:
                        var feedbackDatabaseInfo = new FeedbackDatabaseInfo(this, ioAdapter) {ElementCount = n};
                        feedbackDatabaseInfo.Reader(binaryReader, characterSet);
                        feedbackDatabaseInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        feedbackLinkList.Add(feedbackDatabaseInfo);
                        break;
                    // Database-level roles go to the inherited AccessList; Writer later stamps
                    // DatabaseRole on each entry so they come back here.
                    case ObjectType.DatabaseRole:
                        var databaseAccessInfo = new AccessInfo {ElementCount = n, ObjectType = ObjectType.DatabaseRole};
                        databaseAccessInfo.Reader(binaryReader, characterSet);
                        databaseAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        AccessList.Add(databaseAccessInfo);
                        break;
                    case ObjectType.LanguageFieldTag:
                        var languageTagInfo = new LanguageTagInfo {ElementCount = n};
                        languageTagInfo.Reader(binaryReader, characterSet);
                        languageTagInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        fieldInfo?.LanguageTagList.Add(languageTagInfo);
                        break;

                    case ObjectType.EnumerationValueRoleInfo:
                        var enumAccessInfo = new AccessInfo {ElementCount = n};
                        enumAccessInfo.Reader(binaryReader, characterSet);
                        enumAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        enumerationValueInfo?.AccessList.Add(enumAccessInfo);
                        break;
                    // Each external source becomes the owner of the name, sort and mapping records
                    // that follow it.
                    case ObjectType.ExternalSourceInfo:
                        externalSourceInfo = new ExternalSourceInfo {ElementCount = n};
                        externalSourceInfo.Reader(binaryReader, characterSet);
                        externalSourceInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        fieldInfo?.ExternalSourceList.Add(externalSourceInfo);
                        break;
                    case ObjectType.ExternalSourceNames:
                        var externalSourceText = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        externalSourceInfo?.AddText(externalSourceText);
                        break;
                    case ObjectType.CandidateTermAccessRole:
                        var candidateTermAccessInfo = new AccessInfo {ElementCount = n, ObjectType = type};
                        candidateTermAccessInfo.Reader(binaryReader, characterSet);
                        candidateTermAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        candidateTermAccessList.Add(candidateTermAccessInfo);
                        break;
                    case ObjectType.ExternalSourceSortInfo:
                        var externalSourceSortInfo = new ExternalSourceSortInfo {ElementCount = n};
                        externalSourceSortInfo.Reader(binaryReader, characterSet);
                        externalSourceSortInfo.ObjectChanged = DatabaseInfo_ObjectChanged;

                        // Sort and mapping collections on an external source are created on first
                        // use, and such records arriving before any external source are dropped.
                        if (externalSourceInfo != null)
                        {
                            if (externalSourceInfo.SortCollection == null)
                                externalSourceInfo.SortCollection = new ExternalSourceSortInfoCollection();
                            externalSourceInfo.SortCollection.Add(externalSourceSortInfo);
                        }
                        break;
                    case ObjectType.ExternalSourceMapping:
                        var externalSourceMapping = new ExternalSourceMapping {ElementCount = n};
                        externalSourceMapping.Reader(binaryReader, characterSet);
                        externalSourceMapping.ObjectChanged = DatabaseInfo_ObjectChanged;
                        if (externalSourceInfo != null)
                        {
                            if (externalSourceInfo.MappingCollection == null)
                                externalSourceInfo.MappingCollection = new ExternalSourceMappingCollection();
                            externalSourceInfo.MappingCollection.Add(externalSourceMapping);
                        }
                        break;
                    case ObjectType.RecordType:
                        var recordTypeInfo = new RecordTypeInfo();
                        recordTypeInfo.Reader(binaryReader, characterSet);
                        recordTypeInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        break;
                    case ObjectType.LinkControl:
                        var linkControlNode = new LinkControlNode {ElementCount = n};
                        linkControlNode.Reader(binaryReader, characterSet);

                        internalLinkInfo?.Add(linkControlNode);

                        linkControlNode.ObjectChanged = DatabaseInfo_ObjectChanged;
                        break;
                    case ObjectType.DefaultRecordType:
                        var defaultRecordTypeAccessInfo = new AccessInfo {ElementCount = n, ObjectType = type};
                        defaultRecordTypeAccessInfo.Reader(binaryReader, characterSet);
                        defaultRecordTypeAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        defaultRecordTypes.Add(defaultRecordTypeAccessInfo);
                        break;
                    case ObjectType.EnumerationValueRecordTypeRole:
                        var enumRecordTypeAccessInfo = new AccessInfo {ElementCount = n, ObjectType = type};
                        enumRecordTypeAccessInfo.Reader(binaryReader, characterSet);
                        enumRecordTypeAccessInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
                        enumerationValueInfo?.RecordTypeRoles.Add(enumRecordTypeAccessInfo);
                        break;

                    default:
                        throw new IllegalObjectException(type, pos, PhysicalPath, previousType, previousCount);
                }
            }

            // After the last record the priref field is created in the base collection if the file
            // had none, then every field of the base collection and of each dataset is linked to
            // the indexes whose tags name it, and finally this object's own ObjectChanged is
            // pointed at its handler.
            PrirefFieldInfo(PrirefTagName);
            FindIndexes(FieldInfoCollection);
            foreach (IDatasetInfo dataset in datasetList)
            {
                FindIndexes(dataset.FieldInfoCollection);
            }

            ObjectChanged = DatabaseInfo_ObjectChanged;
        }
  
        /// <summary>
        /// A null collection is ignored.
        /// </summary>
        private void FindIndexes(IFieldInfoCollection fieldInfoCollection)
        {
            if (fieldInfoCollection != null)
            {
                foreach (IFieldInfo fieldInfo in fieldInfoCollection.Values)
                {
                    FindIndexes(fieldInfo);
                }
            }
        }

        /// <summary>
        /// Links a field and every index that lists its tag, or its non-empty link reference, among
        /// its index tags, adding entries in both directions. Example: a field with link reference
        /// "lr" matches an index with tag "lr"; the field joins that index's FieldList and the
        /// index joins the field's IndexList.
        /// </summary>
        public void FindIndexes(IFieldInfo field)
        {
            foreach (var index in indexList)
            {
                foreach (var indexTag in index.IndexTags)
                {
                    if (field.Tag == indexTag.Text ||
                        (!string.IsNullOrEmpty(field.LinkRefTag) && field.LinkRefTag == indexTag.Text))
                        {
                        field.IndexList.Add(index);
                        index.FieldList.Add(field);
                    }
                }
            }
        }

        /// <summary>
        /// Child objects call this handler, which re-raises the change as coming from the database
        /// itself.
        /// </summary>
        void DatabaseInfo_ObjectChanged(object sender)
        {
            OnObjectChanged(this);
        }

        /// <summary>
        /// Recreates the file from scratch in Create mode using the current
        /// pelnemexFileIoCharacterSet: the 6-character version, then the magic number matching that
        /// character set, then the body. Modified is cleared only after the stream has been closed
        /// without an exception.
        /// </summary>
        public override void Writer()
        {
            using (var stream = ioAdapter.OpenFile(PhysicalPath, IOFileMode.Create, IOFileAccess.Write))
            {
                using (var binaryWriter = new BinaryWriter(stream))
                {
                    StringWrite(binaryWriter, pelnemexFileIoCharacterSet, version, 6);
                    switch (pelnemexFileIoCharacterSet)
                    {
                        case CharacterSet.Oem:
                            binaryWriter.Write((short)MagicNumber.DatabaseInfoDos);
                            break;
                        case CharacterSet.Ansi:
                            binaryWriter.Write((short)MagicNumber.DatabaseInfoAnsi);
                            break;
                        case CharacterSet.Utf8:
                            binaryWriter.Write((short)MagicNumber.DatabaseInfoUtf8);
                            break;
                    }
                    Writer(binaryWriter, pelnemexFileIoCharacterSet);
                }
            }
            Modified = false;
        }

        /// <summary>
        /// The order matters to Reader: the settings record first, then indexes, base fields,
        /// datasets, internal links and feedback links, then the four access lists. Each access
        /// entry has its ObjectType overwritten before writing so Reader routes it back to the same
        /// list; entries of defaultRecordTypes, for example, become DefaultRecordType records. Null
        /// entries in those lists are skipped.
        /// </summary>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            DatabaseInfoWriter(binaryWriter, characterSet);
            foreach (IIndexInfo index in indexList)
            {
                index.Writer(binaryWriter, characterSet);
            }

            foreach (IFieldInfo fieldInfo in FieldInfoCollection.Values)
            {
                fieldInfo.Writer(binaryWriter, characterSet);
            }

            foreach (IDatasetInfo dataset in datasetList)
            {
                dataset.Writer(binaryWriter, characterSet);
            }

            foreach (IInternalLinkInfo internalLink in internalLinkList)
            {
                internalLink.Writer(binaryWriter, characterSet);
            }

            foreach (IFeedBackDatabaseInfo feedBackDatabase in feedbackLinkList)
            {
                feedBackDatabase.Writer(binaryWriter, characterSet);
            }

            foreach (IAccessInfo accessInfo in AccessList)
            {
                if (accessInfo != null)
                {
                    accessInfo.ObjectType = ObjectType.DatabaseRole;
                    accessInfo.Writer(binaryWriter, characterSet);
                }
            }
            
            foreach (IAccessInfo accessInfo in defaultPointerFileAccessList)
            {
                if (accessInfo != null)
                {
                    accessInfo.ObjectType = ObjectType.DefaultPointerFileRole;
                    accessInfo.Writer(binaryWriter, characterSet);
                }
            }

            foreach (IAccessInfo accessInfo in candidateTermAccessList)
            {
                if (accessInfo != null)
                {
                    accessInfo.ObjectType = ObjectType.CandidateTermAccessRole;
                    accessInfo.Writer(binaryWriter, characterSet);
                }
            }

            foreach (IAccessInfo accessInfo in defaultRecordTypes)
            {
                if (accessInfo != null)
                {
                    accessInfo.ObjectType = ObjectType.DefaultRecordType;
                    accessInfo.Writer(binaryWriter, characterSet);
                }
            }
        }

        [field: NonSerialized]
        public event EventHandler ObjectReloaded;

        /// <summary>
        /// Callbacks supplied from outside for SQL-backed indexes; NonSerialized keeps them out of
        /// binary serialization and IgnoreDataMember keeps them out of the data contract.
        /// </summary>
        [NonSerialized]
        DeleteIndexDelegate deleteIndex;

        [IgnoreDataMember]
        public DeleteIndexDelegate DeleteIndex
        {
            get { return deleteIndex; }
            set { deleteIndex = value; }
        }

        /// <summary>
        /// Passes each index queued by Delete(IIndexInfo) to DeleteIndex and then empties the
        /// queue. The queue is emptied even when no callback is set, so DeleteCbfIndexes no longer
        /// sees those indexes afterwards.
        /// </summary>
        public void DeleteSqlIndexes()
        {
            if (DeleteIndex != null)
            {
                foreach (IIndexInfo deletedIndex in deletedIndexes)
                {
                    DeleteIndex(deletedIndex);
                }
            }
            deletedIndexes.Clear();
        }

        [NonSerialized]
        CreateIndexDelegate createIndex;

        [IgnoreDataMember]
        public CreateIndexDelegate CreateIndex
        {
            get { return createIndex; }
            set { createIndex = value; }
        }

        /// <summary>
        /// Passes every index in IndexList, not only new ones, to CreateIndex; with no callback set
        /// it does nothing.
        /// </summary>
        public void CreateSqlIndexes()
        {
            if (CreateIndex != null)
            {
                foreach (IIndexInfo index in IndexList)
                {
                    CreateIndex(index);
                }
            }
        }

        /// <summary>
        /// File-based counterpart of DeleteSqlIndexes: deletes "&lt;basePath&gt;.&lt;nnn&gt;" for
        /// each queued index, e.g. "books.004" for file number 4, skips files that are absent and
        /// then empties the queue. basePath must be the .inf path without its extension, as
        /// Delete() computes it.
        /// </summary>
        public void DeleteCbfIndexes(string basePath)
        {
            foreach (var index in deletedIndexes)
            {
                var indexFile = String.Format("{0}.{1:000}", basePath, index.FileNumber);
                if (ioAdapter.FileExists(indexFile))
                {
                    ioAdapter.DeleteFile(indexFile);
                }
            }
            deletedIndexes.Clear();
        }

        /// <summary>
        /// Tag lookup in the base collection with the priref fallback; a null or empty tag skips
        /// the lookup and yields null, since PrirefFieldInfo matches only "priref" or "%0".
        /// </summary>
        public IFieldInfo FindFieldInfo(string tag)
        {
            IFieldInfo fieldInfo = null;
            if (!string.IsNullOrEmpty(tag))
            {
                tag = tag.Trim();
                fieldInfo = FieldInfoCollection[tag];
            }
            return fieldInfo ?? PrirefFieldInfo(tag);
        }

        /// <summary>
        /// Returns the priref field when asked for by tag "%0" or name "priref", creating it
        /// through CreateField if the base collection lacks it; any other input gives null. Each
        /// call re-applies the name, integer type, non-repeated flag and length 11, overwriting
        /// whatever the loaded file held for that field.
        /// </summary>
        private IFieldInfo PrirefFieldInfo(string tagOrFieldName)
        {
            IFieldInfo fieldInfo = null;
            if (tagOrFieldName == PrirefFieldName || tagOrFieldName == PrirefTagName)
            {
                fieldInfo = CreateField(PrirefTagName);
                if (fieldInfo != null)
                {
                    fieldInfo.Name = PrirefFieldName;
                    fieldInfo.Type = FieldTypeEnum.Integer;
                    fieldInfo.Repeated = false;
                    fieldInfo.Length = 11;
                }
            }
            return fieldInfo;
        }

        /// <summary>
        /// Tries the value as a tag first and then as a name within the same collection; the name
        /// step can also return the priref field. Null or blank input, or a null or empty
        /// collection, gives null without searching.
        /// </summary>
        IFieldInfo GetFieldFromCollection(IFieldInfoCollection collection, string tagOrFieldName)
        {
            if (collection == null || collection.Count == 0 || string.IsNullOrWhiteSpace(tagOrFieldName))
            {
                return null;
            }
            IFieldInfo fieldInfo = collection[tagOrFieldName]; 
            if (fieldInfo == null && tagOrFieldName != string.Empty)
            {
                fieldInfo = GetFieldByName(tagOrFieldName, collection);
            }
            return fieldInfo;
        }

        /// <summary>
        /// Current dataset first, then the base collection, then the priref fallback; unlike
        /// FindFieldInfo the tag is not trimmed.
        /// </summary>
        public IFieldInfo FindFieldFromDictionary(string tag)
        {
            IFieldInfo fieldInfo = null;
            if (CurrentDatasetInfo != null)
            {
                fieldInfo = CurrentDatasetInfo.FieldInfoCollection[tag];
            }
            if (fieldInfo == null)
            {
                fieldInfo = FieldInfoCollection[tag];
            }
            if (fieldInfo == null)
            {
                return PrirefFieldInfo(tag);
            }
            return fieldInfo;
        }

        /// <summary>
        /// Name lookup in the base collection with the priref fallback; CreateField relies on it to
        /// detect names already taken.
        /// </summary>
        public IFieldInfo FindFieldByNameFromDictionary(string fieldName)
        {
            return GetFieldByName(fieldName);
        }

        /// <summary>
        /// Current dataset first, then the base collection; each step tries the value as a tag and
        /// then as a name.
        /// </summary>
        public IFieldInfo FindFieldByTagOrName(string tagOrFieldName)
        {
            IFieldInfo fieldInfo = null;
            if (CurrentDatasetInfo != null)
            {
                fieldInfo = GetFieldFromCollection(CurrentDatasetInfo.FieldInfoCollection, tagOrFieldName);
            }
            if (fieldInfo == null)
            {
                fieldInfo = GetFieldFromCollection(FieldInfoCollection, tagOrFieldName);
            }
            return fieldInfo;
        }

        /// <summary>
        /// Order: the current dataset by tag or name, then the base collection by name in the given
        /// language, then FindFieldByTagOrName, which tries the dataset again and then the base
        /// collection. languageNo is cast to LanguageType as it is.
        /// </summary>
        public IFieldInfo FindFieldByTagOrName(string tagOrFieldName, int languageNo)
        {
            var fieldInfo = CurrentDatasetInfo == null
                ? null
                : GetFieldFromCollection(CurrentDatasetInfo.FieldInfoCollection, tagOrFieldName);
            if (fieldInfo == null)
            {
                fieldInfo = GetFieldByName(tagOrFieldName, (LanguageType) languageNo);
                if (fieldInfo == null)
                {
                    fieldInfo = FindFieldByTagOrName(tagOrFieldName);
                }
            }
            return fieldInfo;
        }

        /// <summary>
        /// Linear scan returning the first index with an index tag whose string form equals tag
        /// exactly, case-sensitively; null when none matches.
        /// </summary>
        public IIndexInfo FindIndex(string tag)
        {
            foreach (IIndexInfo index in indexList) //returns the index with the given indexTag
            {
                if (index.IndexTags.Any(indexTag => indexTag.ToString() == tag))
                {
                    return index;
                }
            }
            return null;
        }

        Dictionary<string, IIndexInfo> indexCache = null;

        /// <summary>
        /// retrieves a datbase index by indextag
        /// </summary>
        public IIndexInfo FindIndexByIndexTag(string tag)
        {
            // The dictionary is built on the first call from each index's FirstIndexTag and then
            // kept, so indexes added, removed or retagged afterwards are not reflected. When two
            // indexes share a first tag the later one in IndexList wins, and an index's other tags
            // are never keys.
            if (indexCache == null)
            {
                indexCache = new Dictionary<string, IIndexInfo>();
                foreach (IIndexInfo index in IndexList)
                {
                    indexCache[index.FirstIndexTag] = index;
                }
            }
            IIndexInfo result;
            return indexCache.TryGetValue(tag, out result) ? result : null;
        }

        /// <summary>
        /// The base class decides first; only when it returns null does the current dataset's
        /// WriteAccess decide, and with no dataset selected the result stays null.
        /// </summary>
        public override bool? WriteAccess(string user, IEnumerable<string> groups)
        {
            var result = base.WriteAccess(user, groups);
            if (!result.HasValue)
            {
                IDatasetInfo datasetInfo = CurrentDatasetInfo;
                if (datasetInfo != null)
                {
                    result = datasetInfo.WriteAccess(user, groups);
                }
            }
            return result;
        }

        /// <summary>
        /// Case-insensitive ordinal comparison, so "Main" finds a dataset named "MAIN"; null when
        /// none matches.
        /// </summary>
        public IDatasetInfo FindDataset(string datasetName)
        {
            foreach (IDatasetInfo datasetInfo in datasetList)
            {
                if (string.Compare(datasetInfo.Name, datasetName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return datasetInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// True when any index has a tag whose string form equals tag, the same match FindIndex
        /// uses.
        /// </summary>
        public bool IsIndexed(string tag)
        {
            return indexList.FirstOrDefault(info => info.IndexTags.FirstOrDefault(t => t.ToString() == tag) != null) != null;
        }

        /// <summary>
        /// Base collection only. A found field with no description in that language yields the tag
        /// itself, while an unknown tag yields null.
        /// </summary>
        public string GetFieldNameByTag(string tag, LanguageType language)
        {
            IFieldInfo field = FieldInfoCollection[tag];
            if (field != null)
            {
                string fieldName = field.GetDescription(language);
                return !string.IsNullOrEmpty(fieldName) ? fieldName : tag;
            }
            return null;
        }

        /// <summary>
        /// Uses the English description.
        /// </summary>
        public string GetFieldNameByTag(string tag)
        {
            return GetFieldNameByTag(tag, LanguageType.English);
        }

        public IEnumerable<IFieldInfo> GroupList(string groupName)
        {
            return FieldInfoCollection.GetByGroup(groupName);
        }

        /// <summary>
        /// True when at least one base field belongs to groupName.
        /// </summary>
        public bool IsGroup(string groupName)
        {
            return FieldInfoCollection.GetByGroup(groupName).Count() > 0;
        }

        public bool FieldExists(string tag)
        {
            return FieldInfoCollection.Contains(tag);
        }

        /// <summary>
        /// An empty name counts as existing, matching CurrentDataset where an empty name means no
        /// dataset is selected.
        /// </summary>
        public bool DatasetExists(string dataset)
        {
            return dataset == string.Empty || FindDataset(dataset) != null;
        }

        public bool? UseXml { get; set; }

        /// <summary>
        /// Chains to the adapter constructor with a null adapter.
        /// </summary>
        internal DatabaseInfo() : this(null)
        {
        }

        /// <summary>
        /// Defaults for a new database: locale id 1, elementCount 17 so that a first save writes
        /// every setting up to LocaleID, and the version string the header is written with.
        /// </summary>
        public DatabaseInfo(IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
            localeID = 1;
            elementCount = 17;
            version = "ADL20\0";
        }

        /// <summary>
        /// PrirefFieldInfo matches names against PrirefFieldName, and CreateWordlistIndex names its
        /// index after WordListIndexName.
        /// </summary>
        public static string PrirefFieldName = "priref";
        public static string WordListIndexName = "wordlist";

        /// <summary>
        /// Loads an existing database: sets the path and dataset, reads the file, rejects a dataset
        /// name the file does not define with InvalidDatasetException, and finally registers the
        /// instance in the shared cache. The dataset goes into the field directly because the
        /// setter's check needs datasets that Reader has not loaded yet. It chains to the base
        /// constructor, so the defaults of the adapter constructor are not applied and the version,
        /// locale and counts come from the file.
        /// </summary>
        public DatabaseInfo(PelnemexPath pelnemexPath, IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
            this.ioAdapter = ioAdapter;
            AccessList = new AccessInfoList();
            PhysicalPath = pelnemexPath.Pathname;
            currentDataset = pelnemexPath.CurrentDataset;
            Reader();
            if (!DatasetExists(pelnemexPath.CurrentDataset))
            {
                throw new InvalidDatasetException(pelnemexPath.CurrentDataset);
            }
            AddDatabaseInfo(this);
        }

        private string currentDataset;

        /// <summary>
        /// Setting a non-empty name not found among the datasets throws; null or empty clears the
        /// selection. Every assignment, even of the current name, resets LastAssignedPriref to 0.
        /// </summary>
        public string CurrentDataset
        {
            get
            {
                return currentDataset;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && FindDataset(value) == null)
                {
                    throw new Exception(string.Format("Dataset {0} not found in database {1}", value, baseName));
                }
                currentDataset = value;
                LastAssignedPriref = 0;
            }
        }

        /// <summary>
        /// Resolved by name on every read, so renaming or removing the dataset makes this return
        /// null.
        /// </summary>
        public IDatasetInfo CurrentDatasetInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(currentDataset))
                {
                    return FindDataset(currentDataset);
                }
                return null;
            }
        }

        readonly List<string> duplicateInfo = new List<string>();

        public List<string> DuplicateInfo
        {
            get { return duplicateInfo; }
        }

        /// <summary>
        /// Compares every pair of base fields once, n with each later m, so 3 fields give the pairs
        /// (0,1), (0,2) and (1,2), and records a message for each equal tag. When the first field
        /// of a pair is linked with a link reference it also reports the same link reference on a
        /// linked second field, and any merge destination shared by the two fields' merge tag
        /// lists. Messages from an earlier run are cleared first, and the count of new messages is
        /// returned.
        /// </summary>
        public int CheckDuplicates()
        {
            duplicateInfo.Clear();
            for (int n = 0; n < FieldInfoCollection.Count; n++)
            {
                IFieldInfo fieldInfo1 = FieldInfoCollection.Get(n);
                string tag1 = fieldInfo1.Tag;
                for (int m = n + 1; m < FieldInfoCollection.Count; m++)
                {
                    IFieldInfo fieldInfo2 = FieldInfoCollection.Get(m);
                    string tag2 = fieldInfo2.Tag;
                    if (tag1 == tag2)
                    {
                        duplicateInfo.Add(
                            string.Format("Duplicate tag {0} ({1} and {2}) found in database {3}.", 
                            tag1, 
                            fieldInfo1.TextList[0], 
                            fieldInfo2.TextList[0], 
                            fieldInfo1.DatabaseInfo.PhysicalPath)
                        );
                    }

                    if (fieldInfo1.IsLinked && fieldInfo1.LinkRefTag != string.Empty)
                    {
                        if (fieldInfo2.IsLinked && fieldInfo2.LinkRefTag != string.Empty && fieldInfo1.LinkRefTag == fieldInfo2.LinkRefTag)
                        {
                            duplicateInfo.Add(
                                string.Format("Duplicate link reference {0} found for tags {1} and {2} in database {3}.", 
                                fieldInfo1.LinkRefTag, 
                                tag1, 
                                tag2,
                                fieldInfo1.DatabaseInfo.PhysicalPath)
                            );
                        }
                        foreach (MergeInfo mi1 in fieldInfo1.MergeTagList)
                        {
                            foreach (MergeInfo mi2 in fieldInfo2.MergeTagList)
                            {
                                if (mi1.Destination == mi2.Destination)
                                {
                                    duplicateInfo.Add(
                                        string.Format("Duplicate link destination {0} for tag {1} and tag {2} in database {3}.", 
                                            mi1.Destination, 
                                            tag1, 
                                            tag2,
                                            fieldInfo1.DatabaseInfo.PhysicalPath)
                                    );
                                }
                            }
                        }
                    }

                }

            }
            return duplicateInfo.Count;
        }

        /// <summary>
        /// Event-handler form that marks this database as changed, whatever the sender.
        /// </summary>
        public void SubObjectChanged(object sender, EventArgs e)
        {
            OnObjectChanged(this);
        }

        /// <summary>
        /// Starts from a shallow MemberwiseClone, then gives the copy its own access list,
        /// datasets, feedback links, base fields, indexes and internal links, each filled with
        /// clones of the original entries. Every other reference field, such as
        /// defaultPointerFileAccessList, candidateTermAccessList, defaultRecordTypes,
        /// deletedIndexes and the lazily built caches, stays shared with the original, as do event
        /// subscribers.
        /// </summary>
        public object Clone()
        {
            var newDatabaseInfo = (DatabaseInfo)MemberwiseClone();
            newDatabaseInfo.AccessList = new AccessInfoList();
            foreach (IAccessInfo accessInfo in AccessList)
            {
                newDatabaseInfo.AccessList.Add(accessInfo.Clone() as IAccessInfo);
            }
            newDatabaseInfo.DatasetList = new DatasetCollection();
            foreach (IDatasetInfo datasetInfo in datasetList)
            {
                newDatabaseInfo.DatasetList.Add(datasetInfo.Clone() as IDatasetInfo);
            }
            newDatabaseInfo.FeedBackLinkList = new FeedBackDatabaseCollection();
            foreach (IFeedBackDatabaseInfo feedBackInfo in feedbackLinkList)
            {
                newDatabaseInfo.FeedBackLinkList.Add(feedBackInfo.Clone() as IFeedBackDatabaseInfo);
            }
            newDatabaseInfo.FieldInfoCollection = new FieldInfoCollection(baseName);
            foreach (IFieldInfo fieldInfo in FieldInfoCollection.Values)
            {
                newDatabaseInfo.FieldInfoCollection.Add(fieldInfo.Clone() as IFieldInfo);
            }
            newDatabaseInfo.IndexList = new IndexCollection();
            foreach (IIndexInfo indexInfo in indexList)
            {
                newDatabaseInfo.IndexList.Add(indexInfo.Clone() as IIndexInfo);
            }
            newDatabaseInfo.InternalLinkList = new InternalLinkCollection();
            foreach (IInternalLinkInfo  internalLinkInfo in internalLinkList)
            {
                newDatabaseInfo.InternalLinkList.Add(internalLinkInfo.Clone() as IInternalLinkInfo);
            }
            return newDatabaseInfo;
        }

        /// <summary>
        /// Empties every collection Reader fills, clears Modified and reads the file again, then
        /// raises ObjectReloaded. The clearing has to come first because Reader only ever adds to
        /// these collections.
        /// </summary>
        public override void Reload()
        {
            AccessList.Clear();
            DatasetList.Clear();
            FeedBackLinkList.Clear();
            FieldInfoCollection.Clear();
            IndexList.Clear();
            InternalLinkList.Clear();
            TextList.Clear();
            defaultPointerFileAccessList.Clear();
            candidateTermAccessList.Clear();
            defaultRecordTypes.Clear();
            Modified = false;

            Reader();

            if (ObjectReloaded != null)
            {
                ObjectReloaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds the .inf location from a path of the form "folder+database&gt;dataset": text
        /// before a '+' at position 1 or later is the folder, and text after a '&gt;' at position 1
        /// or later is dropped. Example: "data+books&gt;main" gives "&lt;full path of
        /// data&gt;&lt;separator&gt;books", while "books" alone uses "." as folder. No extension is
        /// added.
        /// </summary>
        public static string InfPath(string pelnemexPath, IIOAdapter ioAdapter)
        {
            string folder;
            string dbase;
            int n = pelnemexPath.IndexOf('+');
            if (n > 0)
            {
                folder = pelnemexPath.Substring(0, n);
                dbase = pelnemexPath.Substring(n + 1);
            }
            else
            {
                folder = ".";
                dbase = pelnemexPath;
            }
            n = dbase.IndexOf('>');
            if (n > 0)
            {
                dbase = dbase.Substring(0, n);
            }

            var directoryInfo = ioAdapter.CreateDirectoryInfo(folder);
            return string.Format("{0}{1}{2}", directoryInfo.FullName, ioAdapter.DirectorySeparatorChar, dbase);
        }

        /// <summary>
        /// Adds a free-text index directly and sets Modified, without wiring its change callback or
        /// assigning a file number here.
        /// </summary>
        public void AddFreeTextIndex(string tag, string indexName)
        {
            indexList.Add(new IndexInfo(this, tag, indexName));
            Modified = true;
        }

        /// <summary>
        /// Only paths starting with ".." are resolved, against the directory of FileName or "."
        /// when FileName is null; anything else is returned unchanged. A '+' separates folder from
        /// database and only the folder part is combined. Example: FileName "c:\data\books.inf" and
        /// "..\people+persons" give "c:\data\..\people+persons"; Path.Combine does not collapse
        /// "..", and parts after a second '+' are dropped.
        /// </summary>
        public string LinkedDatabasePath(string relativeDatabasePath)
        {
            if (!relativeDatabasePath.StartsWith(".."))
            {
                return relativeDatabasePath;
            }

            // Get the path to the db's directory
            var dbDir = this.FileName != null ? Path.GetDirectoryName(this.FileName) : ".";

            // Split the path into file and database
            var dbParts = relativeDatabasePath.Split('+');
            if (dbParts.Length > 1)
            {
                dbDir = Path.Combine(dbDir, dbParts[0]);
                // Append the FileName back to the path, seperated with '+' that Split the relativeDatabasePath
                dbDir += string.Format("+{0}", dbParts[1]);
            }
            else
            {
                dbDir = Path.Combine(dbDir, relativeDatabasePath);
            }

            return dbDir;
        }

        /// <summary>
        /// "=" means this database; any other path is resolved with LinkedDatabasePath and fetched
        /// through the shared cache, so repeated calls return the same instance.
        /// </summary>
        public IPelnemexDatabaseInfo GetLinkedDatabaseInfo(string databasePath)
        {
            if (databasePath == "=")
            {
                return this;
            }
            return CreateDatabaseInfo(LinkedDatabasePath(databasePath), ioAdapter);
        }

        /// <summary>
        /// Same as GetLinkedDatabaseInfo, except that "=" yields the database the field belongs to,
        /// which can be another object than this one.
        /// </summary>
        public IPelnemexDatabaseInfo LinkedDatabaseInfo(IFieldInfo fieldInfo)
        {
            string linkedDatabasePath = fieldInfo.LinkedDatabasePath;
            if (linkedDatabasePath == "=")
            {
                return fieldInfo.DatabaseInfo;
            }

            return CreateDatabaseInfo(LinkedDatabasePath(linkedDatabasePath), ioAdapter);
        }

        /// <summary>
        /// Turns on KeepStatistics and clears each index's statistics; every entry must be an
        /// IndexInfo because of the cast.
        /// </summary>
        public void ClearInitIndexStatistics()
        {
            this.KeepStatistics = true;
            foreach (IIndexInfo indexInfo in indexList)
            {
                ((IndexInfo)indexInfo).ClearIndexStatistics();
            }
        }

        public bool KeepStatistics { get; private set; }

        /// <summary>
        /// Throws on duplicate indexes first and then validates each base field; fields inside
        /// datasets are not validated here.
        /// </summary>
        public override void Validate()
        {
            CheckDuplicateIndexNames();
            foreach (IFieldInfo fieldInfo in FieldInfoCollection.Values)
            {
                fieldInfo.Validate();
            }
        }

        /// <summary>
        /// Throws DuplicateIndexNameException for the first entry the HashSet already holds, where
        /// equality is whatever the index type's Equals and GetHashCode define.
        /// </summary>
        void CheckDuplicateIndexNames()
        {
            var found = new HashSet<IIndexInfo>();
            for (var i = 0; i < IndexList.Count; i++)
            {
                var indexInfo = IndexList[i];
                if (found.Contains(indexInfo))
                {
                    var conflict = found.FirstOrDefault(x => x == indexInfo);
                    throw new DuplicateIndexNameException(indexInfo, conflict);
                }
                else
                {
                    found.Add(IndexList[i]);
                }
            }
        }

        /// <summary>
        /// Link type on Priref: none = true, prohibited = false
        /// </summary>
        bool? internalLinksOnPriref = null;
        /// <summary>
        /// Records the first value and afterwards only checks agreement: a later call with a
        /// different value throws PelnemexObjectInconsistentInternalLinksSetupException.
        /// </summary>
        private void SetInternalLinksOnPriref(bool value)
        {
            if (!internalLinksOnPriref.HasValue)
            {
                internalLinksOnPriref = value;
            }
            else if (value != internalLinksOnPriref)
            {
                throw new PelnemexObjectInconsistentInternalLinksSetupException();
            }
        }

        /// <summary>
        /// Empty tags and tags that do not resolve to a field are ignored; a resolved field
        /// contributes true when it is linked with a link reference and false otherwise.
        /// </summary>
        private void CheckLinkForTag(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                IFieldInfo tagField = FindFieldFromDictionary(tag);
                if (tagField != null)
                {
                    SetInternalLinksOnPriref(tagField.IsLinked && !string.IsNullOrEmpty(tagField.LinkRefTag));
                }
            }
        }

        /// <summary>
        /// Computed on first read over the tags of every internal link; they must all agree or the
        /// getter throws. The result is true only when every resolved tag is linked by link
        /// reference. If no tag resolves, the value stays unset, false is returned and the scan
        /// runs again next time; once set, the result is kept even if links change.
        /// </summary>
        public bool InternalLinksOnLinkref
        {
            get
            {
                if (!internalLinksOnPriref.HasValue)
                {
                    foreach (IInternalLinkInfo internalLinkInfo in internalLinkList)
                    {
                        CheckLinkForTag(internalLinkInfo.BroaderTermTag);
                        CheckLinkForTag(internalLinkInfo.NarrowerTermTag);
                        CheckLinkForTag(internalLinkInfo.UsedForTag);
                        CheckLinkForTag(internalLinkInfo.UsedForTag);
                        CheckLinkForTag(internalLinkInfo.RelatedTermTag);
                        CheckLinkForTag(internalLinkInfo.EquivalentTermTag);
                        CheckLinkForTag(internalLinkInfo.SemanticFactorForTag);
                        CheckLinkForTag(internalLinkInfo.SemanticFactorTag);
                    }
                }
                return internalLinksOnPriref.HasValue && internalLinksOnPriref.Value;
            }
        }

        /// <summary>
        /// These tag helpers pass straight through to InternalLinkList.
        /// </summary>
        public string RelatedTag(string termTag)
        {
            return InternalLinkList.RelatedTag(termTag);
        }

        public string NarrowerTag(string termTag)
        {
            return InternalLinkList.NarrowerTag(termTag);
        }

        public string BroaderTag(string termTag)
        {
            return InternalLinkList.BroaderTag(termTag);
        }

        public string EquivalentTag(string termTag)
        {
            return InternalLinkList.EquivalentTag(termTag);
        }

        public string UseTag(string termTag)
        {
            return InternalLinkList.UseTag(termTag);
        }

        public string UsedForTag(string termTag)
        {
            return InternalLinkList.UsedForTag(termTag);
        }

        public string PseudonymTag(string termTag)
        {
            return InternalLinkList.PseudonymTag(termTag);
        }

        public string PseudonymForTag(string termTag)
        {
            return InternalLinkList.PseudonymForTag(termTag);
        }

        /// <summary>
        /// Searching may be expanded to narrower terms
        /// </summary>
        public bool ExpandedSearchPossible
        {
            // True when any internal link is of the Automatic type.
            get
            {
                return internalLinkList.Any(x => x.LinkType == InternalLinkType.Automatic);
            }
        }

        /// <summary>
        /// Takes the first Automatic link whose narrower-term tag resolves to a field and returns
        /// that field's link reference, or its own tag when it has none; null when no such link
        /// resolves.
        /// </summary>
        public string ChildReference
        {
            get
            {
                foreach (IInternalLinkInfo internalLink in from internalLink in internalLinkList
                                                          where internalLink.LinkType == InternalLinkType.Automatic
                                                          select internalLink)
                {
                    var childTag = internalLink.NarrowerTermTag;
                    var fieldInfo = FindFieldFromDictionary(childTag);
                    if (fieldInfo != null)
                    {
                        return string.IsNullOrEmpty(fieldInfo.LinkRefTag) ? fieldInfo.Tag : fieldInfo.LinkRefTag;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Mirror of ChildReference using the broader-term tag.
        /// </summary>
        public string ParentReference
        {
            get
            {
                foreach (IInternalLinkInfo internalLink in from internalLink in internalLinkList
                                                          where internalLink.LinkType == InternalLinkType.Automatic
                                                          select internalLink)
                {
                    string parentTag = internalLink.BroaderTermTag;
                    IFieldInfo fieldInfo = FindFieldFromDictionary(parentTag);
                    if (fieldInfo != null)
                    {
                        return string.IsNullOrEmpty(fieldInfo.LinkRefTag) ? fieldInfo.Tag : fieldInfo.LinkRefTag;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Adds the given index itself, not a copy as AppendIndex does, wires its change callback
        /// and marks the database as changed; its file number is left as it is.
        /// </summary>
        public void AddIndex(IIndexInfo indexInfo)
        {
            indexInfo.ObjectChanged = DatabaseInfo_ObjectChanged;
            IndexList.Add(indexInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// The field lists below are computed on first read and then kept for the object's
        /// lifetime; later changes to the fields show up only as far as the enumerables returned by
        /// the collection are evaluated lazily.
        /// </summary>
        private IEnumerable<IFieldInfo> fieldsWithDefaultValues;
        private IEnumerable<IFieldInfo> fieldsWithAutomaticNumbering;
        public IEnumerable<IFieldInfo> FieldsWithDefaultValues
        {
            get
            {
                if (fieldsWithDefaultValues == null)
                {
                    fieldsWithDefaultValues = this.FieldInfoCollection.GetDefaultValueFields();
                }
                return fieldsWithDefaultValues;
            }
        }

        public IEnumerable<IFieldInfo> FieldsWithAutomaticNumbering
        {
            get 
            {
                if (fieldsWithAutomaticNumbering == null)
                {
                    fieldsWithAutomaticNumbering = this.FieldInfoCollection.GetAutomaticNumberingFields();
                }
                return fieldsWithAutomaticNumbering; 
            }
        }

        /// <summary>
        /// Reset to 0 by every CurrentDataset assignment.
        /// </summary>
        public int LastAssignedPriref { get; set; }


        /// <summary>
        /// Process-wide cache of loaded databases, keyed by CacheId.
        /// </summary>
        static readonly Dictionary<string, DatabaseInfo> cache = new Dictionary<string, DatabaseInfo>();

        /// <summary>
        /// Normalises the path to backslashes and lower case, so "Data/Books&gt;Main" becomes
        /// "data\books&gt;main", and looks up the shared instance. On a miss the path constructor
        /// loads the file and adds itself to the cache, and validation runs only then; a hit
        /// returns the existing instance without rereading the file. CurrentDataset is set on every
        /// call, which also resets LastAssignedPriref.
        /// </summary>
        public static IPelnemexDatabaseInfo CreateDatabaseInfo(string path, IIOAdapter ioAdapter, bool validate = true)
        {
            var pathKey = path.Replace('/', '\\').ToLowerInvariant();
            var pelnemexPath = new PelnemexPath(pathKey);

            var key = CacheId(pelnemexPath, pelnemexPath.CurrentDataset);
            DatabaseInfo databaseInfo;
            if (!cache.TryGetValue(key, out databaseInfo))
            {
                databaseInfo = new DatabaseInfo(pelnemexPath, ioAdapter);
                if (validate)
                {
                    databaseInfo.Validate();
                }
            }
            databaseInfo.CurrentDataset = pelnemexPath.CurrentDataset;
            return databaseInfo;
        }

        /// <summary>
        /// Always loads and validates a fresh instance, but the constructor still registers it in
        /// the cache when no instance with the same key is there yet.
        /// </summary>
        public static IPelnemexDatabaseInfo CreateDatabaseInfoUncached(string path, IIOAdapter ioAdapter)
        {
            var pathKey = path.Replace('/', '\\').ToLowerInvariant();
            var pelnemexPath = new PelnemexPath(pathKey);
            var databaseInfo = new DatabaseInfo(pelnemexPath, ioAdapter) { CurrentDataset = pelnemexPath.CurrentDataset };
            databaseInfo.Validate();
            return databaseInfo;
        }

        /// <summary>
        /// The first registration wins; an existing entry with the same key is left in place.
        /// </summary>
        internal static void AddDatabaseInfo(DatabaseInfo databaseInfo)
        {
            var pathKey = databaseInfo.PhysicalPath.Replace('/', '\\').ToLowerInvariant();
            var pelnemexPath = new PelnemexPath(pathKey);

            var key = CacheId(pelnemexPath, databaseInfo.CurrentDataset);
            if (!cache.ContainsKey(key))
            {
                cache[key] = databaseInfo;
            }
        }

        /// <summary>
        /// Prefers the directory resolved against the process's current directory and falls back to
        /// the path as written when that directory does not exist; an absolute DirectoryPath comes
        /// back unchanged from Path.Combine. The key is "&lt;directory&gt;+&lt;base name&gt;", plus
        /// "&gt;" and the dataset when one is given. Example: current directory "c:\app",
        /// DirectoryPath "data", base "books" and dataset "main" give "c:\app\data+books&gt;main"
        /// if that folder exists.
        /// </summary>
        private static string CacheId(PelnemexPath pelnemexPath, string dataset)
        {
            var directory = Path.Combine(Environment.CurrentDirectory, pelnemexPath.DirectoryPath);
            if (!Directory.Exists(directory))
            {
                directory = pelnemexPath.DirectoryPath;
            }
            return directory + "+" + pelnemexPath.BaseName + (!string.IsNullOrEmpty(dataset) ? ">" + dataset : "");
        }

        /// <summary>
        /// Computed once from the base collection and then kept.
        /// </summary>
        private IEnumerable<IFieldInfo> temporaryFields;
        public IEnumerable<IFieldInfo> TemporaryFields
        {
            get
            {
                if (temporaryFields == null)
                {
                    temporaryFields = this.FieldInfoCollection.GetTemporaryFields();
                }
                return temporaryFields;
            }
        }

        /// <summary>
        /// Collects, once, the fields named by the broader-term tag of each Automatic link that are
        /// linked by link reference; lookups go through FindFieldByTagOrName, so the dataset
        /// selected at the first read affects the result.
        /// </summary>
        List<IFieldInfo> hierarchyFields;
        public IEnumerable<IFieldInfo> HierarchyFields
        {
            get 
            {
                if (hierarchyFields == null)
                {
                    hierarchyFields = new List<IFieldInfo>();
                    foreach (IInternalLinkInfo internalLink in internalLinkList.Where(i => i.LinkType == InternalLinkType.Automatic))
                    {
                        IFieldInfo fieldInfo = this.FindFieldByTagOrName(internalLink.BroaderTermTag);
                        if (fieldInfo != null && fieldInfo.IsLinked && !string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag))
                        {
                            hierarchyFields.Add(fieldInfo);
                        }
                    }
                    
                }
                return hierarchyFields; 
            }
        }

        /// <summary>
        /// Base fields marked inheritable, plus those of the dataset selected at the first read.
        /// The Where filters run lazily, so the inheritable flags are checked at enumeration time,
        /// but the choice of dataset collection is fixed once built.
        /// </summary>
        private IEnumerable<IFieldInfo> inheritableFields;
        public IEnumerable<IFieldInfo> InheritableFields
        {
            get
            {
                if (inheritableFields == null)
                {
                    inheritableFields = this.FieldInfoCollection.Values.Where(f => f.IsInheritable);
                    if (CurrentDatasetInfo != null)
                    {
                        inheritableFields =
                            inheritableFields.Concat(
                                CurrentDatasetInfo.FieldInfoCollection.Values.Where(f => f.IsInheritable));
                    }
                }
                return inheritableFields;
            }
        }

        /// <summary>
        /// Builds parent groups for the base collection with no parent and then for every dataset
        /// collection with the base collection as parent; all of them must be FieldInfoCollection
        /// instances, since the results of the as-casts are used unchecked.
        /// </summary>
        public void CreateParentGroups()
        {
            var baseCollection = FieldInfoCollection as FieldInfoCollection;
            baseCollection.CreateParentGroups(null);

            foreach (var dataset in DatasetList)
            {
                (dataset.FieldInfoCollection as FieldInfoCollection).CreateParentGroups(baseCollection);
            }
        }
    }
}
