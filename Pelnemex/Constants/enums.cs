/*
 * Defines the enumerations shared across Pelnemex: access and authentication states, field, index
 * and search kinds, record options and pointer file settings. Several enums keep an explicitly
 * numbered core and then append members with no value. Each of those takes one more than the
 * member just before it, whether that member is explicit or an alias, so inserting or reordering
 * members shifts their numbers. Enums marked [Flags] are combined bitwise, and two of them use
 * long as their base so options can go past bit 31.
 */
using System;
using System.Runtime.Serialization;

namespace Pelnemex.Constants
{
    /// <summary>
    /// Values are explicit from 0 to 5. Undefined at 0 is what default(AccessType) holds, and
    /// Restricted at 5 sits numerically above Full.
    /// </summary>
    public enum AccessType
    {
        Undefined = 0,
        None = 1,
        Read = 2,
        Write = 3,
        Full = 4,

        // members used by other generations of the callers
        Restricted = 5
    }
    /// <summary>
    /// Numbering starts at 261 rather than 0, so default(AdaplSymbolType) is 0 and matches no
    /// member; every member carries its number explicitly, 261 to 265.
    /// </summary>
    public enum AdaplSymbolType
    {
        Integer = 261,
        Numeric = 262,
        String = 263,

        // members used by other generations of the callers
        Logical = 264,
        Double = 265
    }

    /// <summary>
    /// Members after Diagnostic have no explicit value and count on from 4: ADLIBXML is 5,
    /// FieldDefinitions 6, and so on up to brief at 11.
    /// </summary>
    public enum PelnemexXmlType
    {
        Undefined = 0,
        Unstructured = 1,
        Structured = 2,
        Grouped = 3,
        Diagnostic = 4,

        // members used by other generations of the callers
        ADLIBXML,
        FieldDefinitions,
        Inverted,
        Mixed,
        PelnemexXmlM3,
        ResultRecords,
        brief
    }

    /// <summary>
    /// Successful starts at 1, so 0, the default of an unassigned value, matches no status.
    /// </summary>
    public enum AuthenticationStatus
    {
        Successful = 1,
        Failed = 2,
        InvalidUserOrPassword = 3,
        AccessDenied = 4,
        DatabaseNotFound = 5,
        DatabaseConnectFailure = 6,
        ApplicationNotFound = 7,
        NoDefaultApplication = 8,
        NotImplemented = 9
    }

    /// <summary>
    /// No values are given, so members number 0 to 4 in declared order and None is the default.
    /// </summary>
    public enum AuthenticationType
    {
        None,
        PelnemexPbk,
        PelnemexDatabase,
        ActiveDirectory,
        Http
    }

    /// <summary>
    /// Values are implicit from None at 0, and the later members continue the sequence: Functional
    /// is 4 and VisualSoft is 12.
    /// </summary>
    public enum AuthorizationType
    {
        None,
        Exclude,
        Include,
        Rights,

        // members used by other generations of the callers
        Functional,
        User,
        Group,
        Application,
        DataBase,
        Record,
        SeparateTables,
        VISIBLE,
        VisualSoft
    }

    /// <summary>
    /// Never follows Undefined at 0, so it is 1; the rest count on, with OnDigitalAsset 4, Manual 5
    /// and DerivalEvaluateNonValue 10.
    /// </summary>
    public enum AutomaticNumberAssignmentMomentType
    {
        Undefined = 0,
        Never,
        DuringInputOrEdit,
        BeforeStorage,
        OnDigitalAsset,

        // members used by other generations of the callers
        Manual,
        External,
        OnCheckIn,
        OnCreation,
        DerivalEvaluateAlways,
        DerivalEvaluateNonValue
    }

    /// <summary>
    /// FullyAutomatic is 1 and AllowManual 2, counting on from Undefined.
    /// </summary>
    public enum AutomaticNumberAssignmentType
    {
        Undefined = 0,
        FullyAutomatic,
        AllowManual
    }

    /// <summary>
    /// And through WhenNot are fixed at 0 to 4, and the later members follow from Except at 5 to
    /// WhenNand at 9. None is therefore 7, and the default value is And.
    /// </summary>
    public enum BooleanOperator
    {
        And = 0,
        Or = 1,
        Not = 2,
        When = 3,
        WhenNot = 4,

        // members used by other generations of the callers
        Except,
        NonBoolean,
        None,
        WhenAnd,
        WhenNand
    }

    /// <summary>
    /// Flag values are powers of two, so any mix of case options fits in one int; for example,
    /// Upper | Accent is 5. No member is 0, so an empty combination has no name.
    /// </summary>
    [Flags]
    public enum Case
    {
        Upper = 1,
        Lower = 2,
        Accent = 4,
        True = 8,
    }

    /// <summary>
    /// Oem is 0 and therefore the value of default(CharacterSet).
    /// </summary>
    public enum CharacterSet
    {
        Oem,
        Ansi,
        Utf8,
    }

    [Serializable]
    public enum ColumnDataType
    {
        /// <summary>
        /// Members are String 0, Int32 1 and DateTime 2, so reordering them would change the number
        /// each name maps to.
        /// </summary>
        String,
        Int32,
        DateTime
    }

    public enum ContentTypeEnum
    {
        Image,
        Audio,
        Video,
        Text,
        Application,
        Model,
        Chemical
    }

    /// <summary>
    /// Undefined at 0 is the default, and the three storage kinds take 1 to 3.
    /// </summary>
    public enum DataSourceType
    {
        Undefined = 0,
        PelnemexFileShareStorage,
        SqlServerStorage,
        OracleStorage
    }

    /// <summary>
    /// FileName to Gosub are explicit at 1, 2, 4 and 8. SubroutineEnd has no value of its own and
    /// takes 9, one past Gosub.
    /// </summary>
    public enum DebugInfoEnum
    {
        FileName = 1,
        LineNumber = 2,
        BreakPoint = 4,
        Gosub = 8,

        // members used by other generations of the callers
        SubroutineEnd
    }

    /// <summary>
    /// Undefined at 0 and None at 1 are separate values. The later members continue with
    /// AutomaticSerialNumber 6, Hour 7 and KeyWord 8.
    /// </summary>
    public enum DefaultType
    {
        Undefined = 0,
        None = 1,
        CurrentDate = 2,
        CurrentTime = 3,
        UserName = 4,
        Value = 5,

        // members used by other generations of the callers
        AutomaticSerialNumber,
        Hour,
        KeyWord
    }

    /// <summary>
    /// Codes are explicit and sparse, from 0 to 362. The two members after SmtpHostConnectionError
    /// count on from it, so FdWrongInterface is 363 and RepeatReadNotDone is 364.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        TagNotFound = 1,
        RecordNotFoundError = 7,
        InternalError = 8,
        MustLockError = 30,
        AlreadyLockedError = 34,
        LockWriteError = 38,
        InvalidFdNameError = 55,
        EvalSelectNo = 103,
        FieldMandatory = 156,
        MailError = 332,
        SmtpHostnameNotFoundError = 361,
        SmtpHostConnectionError = 362,

        // members used by other generations of the callers
        FdWrongInterface,
        RepeatReadNotDone
    }

    /// <summary>
    /// Backed by long and marked [Flags], so options combine bitwise; for example, Pointer | Next
    /// is 3. Bits 64, 128 and 256 are not named, and Where jumps to 512.
    /// </summary>
    [Flags]
    public enum FacsReadOptions : long
    {
        Pointer = 1,
        Next = 2,
        Update = 4,
        UseText = 8,
        UseFloat = 16,
        UseInt = 32,
        Where = 512,

        // members used by other generations of the callers
        First = 1024,
        ForeignKey = 2048,
        MfnOnly = 4096,
        MfnPri = 8192,
        PriOnly = 16384
    }

    /// <summary>
    /// Values 0 to 31 are explicit. BDate and the four members after it have none and count on from
    /// DateOrTime, giving BDate 32 through UsIsoDate 36.
    /// </summary>
    public enum FieldTypeEnum
    {
        Default = 0,
        Text = 1,
        Letters = 2,
        Numeric = 3,
        Integer = 4,
        DateGeneral = 5,
        DateUsa = 6,
        DateEuropean = 7,
        DateIso = 8,
        Time = 9,
        Isbn = 10,
        Issn = 11,
        Logical = 12,
        Enumerate = 13,
        Application = 14,
        Image = 15,
        Temporary = 16,
        Rtf = 17,
        Html = 18,
        DatePeriod = 19,
        Group = 20,
        GeoLocation = 21,

        // members used by other generations of the callers
        Double = 22,
        HexAddress = 23,
        MergeKey = 24,
        Priref = 25,
        Simple = 26,
        TimeStamp = 27,
        Timer = 28,
        Unknown = 29,
        VirtualLinked = 30,
        DateOrTime = 31,
        BDate,
        DateTime,
        ExpansionField,
        PelnemexDateUsa,
        UsIsoDate
    }

    /// <summary>
    /// ReadWrite is the bitwise OR of Read and Write, 1 | 2 = 3, so testing (value &amp; Read) != 0
    /// holds for both Read and ReadWrite.
    /// </summary>
    public enum IOFileAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write
    }

    /// <summary>
    /// Members are numbered 1 to 6 with no zero member, so default(IOFileMode) matches none of
    /// them. The numbers equal those of System.IO.FileMode for the same names.
    /// </summary>
    public enum IOFileMode
    {
        CreateNew = 1,
        Create = 2,
        Open = 3,
        OpenOrCreate = 4,
        Truncate = 5,
        Append = 6,
    }

    /// <summary>
    /// Each named value is 0 or a single bit, so options combine bitwise. ReadWrite has its own
    /// bit, 4, rather than being Read | Write (3), so a check for it must test that bit.
    /// </summary>
    [Flags]
    public enum IOFileShare
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 4,
        Delete = 8,
        Inheritable = 16,
    }

    /// <summary>
    /// MsSql is 0 and therefore the default.
    /// </summary>
    public enum ImageServerType
    {
        MsSql,
        Oracle,
        FileSystem
    }

    /// <summary>
    /// TableCreateError has no value and takes 5, one past Info.
    /// </summary>
    public enum IndexErrorType
    {
        MissingIndexValue = 0,
        ExtraIndexValue = 1,
        IntegerConversionError = 2,
        GeneralError = 3,
        Info = 4,

        // members used by other generations of the callers
        TableCreateError
    }

    /// <summary>
    /// Implicit values run on from Undefined at 0: Stripped is 10, DatePeriod to ReverseTree are 11
    /// to 13, and Display starts at 14 and runs on to WordList at 52. Inserting a member anywhere
    /// shifts every later value.
    /// </summary>
    public enum IndexType
    {
        Undefined = 0,
        Text,
        Integer,
        FreeText,
        Date,
        Logical,
        IsoDate,
        Numeric,
        AlphaNumeric,
        DoubleMetaPhone,
        Stripped,
        // not to be used on top level index elements
        DatePeriod,
        Tree,
        ReverseTree,

        // members used by other generations of the callers
        Display,
        CultureDateTimeDisplay,
        NationalDateTimeDisplay,
        DoubleDisplay,
        LiteralDateAsNumber,
        MultilineListIndex,
        OffsetListIndex,
        StreamedListIndex,
        TreeText,
        PicturePointer,
        PredictionDictionary,
        CalculatedKey,
        ComtradeKey,
        ApproximateIsoDate,
        Compound,
        Decimal,
        Enum,
        Exact,
        File,
        IsoUsDate,
        IsoYear,
        Link,
        LoanDates,
        LocateBottom,
        LocateInbox,
        LocateNear,
        LocateRight,
        LocateTop,
        Location,
        Pointersystem,
        STEMMEDSEARCH,
        Sequence,
        Time,
        Value,
        Word,
        WordGroup,
        liaison,
        DateTime,
        WordList
    }

    /// <summary>
    /// The later names alias the six link types, so HierarchicalLink and Narrower both equal
    /// Type1InternalLink (1), and ToString on such a value may return any of its names. Synonym
    /// follows the last alias, Pseudonym at 6, so it is 7; Automatic, GetPreferred and
    /// MultipleValueSearch are 8 to 10.
    /// </summary>
    public enum InternalLinkType
    {
        Undefined = 0,
        Type1InternalLink,
        Type2InternalLink,
        Type3InternalLink,
        Type4InternalLink,
        Type5InternalLink,
        Type6InternalLink,

        // members used by other generations of the callers
        HierarchicalLink = Type1InternalLink,
        Narrower = Type1InternalLink,
        AssociationLink = Type2InternalLink,
        Related = Type2InternalLink,
        EquivalenceLink = Type3InternalLink,
        Equivalent = Type3InternalLink,
        EquivalenceActiveLink = Type4InternalLink,
        UsedFor = Type4InternalLink,
        SemanticLink = Type5InternalLink,
        Pseudonym = Type6InternalLink,
        Synonym,
        Automatic,
        GetPreferred,
        MultipleValueSearch
    }

    /// <summary>
    /// FirstDayOfPeriod is 0 and so is the default.
    /// </summary>
    public enum IsoDateCompletionMethod
    {
        FirstDayOfPeriod,
        LastDayOfPeriod
    }

    /// <summary>
    /// Members take 0 to 14 in declared order, from English 0 to Chinese 14, so reordering them
    /// changes the number of each language.
    /// </summary>
    public enum LanguageType
    {
        English,
        Dutch,
        French,
        German,
        Arabic,
        Italian,
        Greek,
        Portugese,
        Russian,
        Swedish,
        Hebrew,
        Danish,
        Norwegian,
        Finnish,
        Chinese,
    }

    /// <summary>
    /// The values 0 to 2 put None below Partial and Partial below Exact numerically.
    /// </summary>
    public enum Match
    {
        None = 0,
        Partial = 1,
        Exact = 2,
    }

    /// <summary>
    /// Label has no value and takes 5, after MetaDataModificationUser at 4.
    /// </summary>
    public enum MetaDataType
    {
        MetaDataNone,
        MetaDataCreationDate,
        MetaDataModificationDate,
        MetaDataCreationUser,
        MetaDataModificationUser,

        // members used by other generations of the callers
        Label,
    }

    /// <summary>
    /// Backed by byte, so every flag must fit in 0x00 to 0xFF; the top bit, 0x80, is
    /// STRIP_QUESTIONMARK. Since Term is 0, IndexTerm is 0x08, IndexStripped is 0x04 | 0x08 = 0x0C,
    /// and HasFlag(Method.Term) is true for every value, so Term has to be tested with equality.
    /// </summary>
    [Flags]
    public enum Method : byte
    {
        // the standard search method does in fact not exists so we type it as "term"=0 so it integrates with the other flags
        Term = 0,
        Sort = 0x02,
        Stripped = 0x04,
        WithSqlTruncation = 0x08,
        Unique = 0x10,

        // internally used as index on term occurrences
        IndexTerm = Term | WithSqlTruncation,
        // internally used as index on stripped indexes
        IndexStripped = Stripped | IndexTerm,
        /// <summary>
        /// 0x10 | 0x08 gives 0x18.
        /// </summary>
        IndexTermUnique = Unique | WithSqlTruncation,
        /// <summary>
        /// FreeText takes the low bit, 0x01, so FreeTextUnique is 0x01 | 0x10 = 0x11.
        /// </summary>
        FreeText = 0x01,
        FreeTextUnique = FreeText | Unique,

        // normalization options of Telrarex.Normalization
        INDEX_ALPHA = 0x20,
        KEEP_FALSE = 0x40,
        STRIP_QUESTIONMARK = 0x80,
    }

    /// <summary>
    /// Values are explicit and grouped: 0 to 76 with no gaps, 100 to 110 for the Adloan members,
    /// and 200, 201 and 203 for import and export jobs. VoidObject at -1 lies below them all.
    /// </summary>
    public enum ObjectType
    {
        VoidObject = -1,
        ApplicationInfo = 0,
        DataSourceInfo = 1,
        Method = 2,
        MethodScreen = 3,
        ScreenInfo = 4,
        ScreenFieldInfo = 5,
        FacsName = 6,
        OutputFormat = 7,
        FieldText = 8,
        MethodText = 9,
        Database = 10,
        Index = 11,
        Field = 12,
        Dataset = 13,
        MergeTag = 14,
        WriteBackTag = 15,
        Obsolete1 = 16,
        InternalLink = 17,
        FeedbackLink = 18,
        DataBaseText = 19,
        LanguageFieldNames = 20,
        ScreenText = 21,
        ApplicationTitle = 22,
        User = 23,
        DatabaseRole = 24,
        MethodSortSpecification = 25,
        DatasetRole = 26,
        FieldRole = 27,
        MethodRole = 28,
        ScreenRole = 29,
        EnumerationValue = 30,
        EnumerationLanguageValue = 31,
        SearchParameters = 32,
        DataSourceRole = 33,
        Defaults = 34,
        ObsoleteImportJob = 35,
        ObsoleteImportJobTagList = 36,
        MergeListTag = 37,
        FieldMethodText = 38,
        FieldLabelText = 39,
        OdbcDataSource = 40,
        ExportFormat = 41,
        FriendlyDatabaseText = 42,
        FriendlyDatabaseRole = 43,
        FriendlyDatabase = 44,
        OutputJobRole = 45,
        OutputJobTitle = 46,
        OutputJobDescription = 47,
        LanguageFieldTag = 48,
        SuppressConditionInfo = 49,
        ReadOnlyConditionInfo = 50,
        DataLanguageInfo = 51,
        SuppressScreenConditionInfo = 52,
        EnumerationValueRoleInfo = 53,
        ExternalSourceInfo = 54,
        ExternalSourceNames = 55,
        DefaultPointerFileRole = 56,
        CandidateTermAccessRole = 57,
        PrivateCloudInfo = 58,
        PrivateCloudText = 59,
        PrivateCloudRoleInfo = 60,
        ExternalSourceSortInfo = 61,
        ExternalSourceMapping = 62,
        RecordType = 63,
        LinkControl = 64,
        RecordTypeRole = 65,
        DefaultRecordType = 66,
        TaskInfo = 67,
        EnumerationValueRecordTypeRole = 68,
        RelationText = 69,
        ReverseRelationText = 70,
        TaskInfoText = 71,
        TaskInfoRole = 72,
        ConnectEntitiesObject = 73,
        ConnectEntitiesText = 74,
        ConnectEntitiesRole = 75,
        FieldTag = 76,

        AdloanParameters = 100,
        AdloanLibrary = 101,
        AdLoanLoanCategory = 102,
        AdloanScreen = 103,
        AdloanTime = 104,
        AdloanException = 105,
        AdloanClosedPeriod = 106,
        AdloanFine = 107,
        AdloanFineDay = 108,
        AdloanUser = 109,
        AdloanDataFolder = 110,

        ImportJob = 200,
        ImportTagPair = 201,
        ExportJob = 203,

        TextFile = 500,

        /// <summary>
        /// PointerfileRole is declared last, but its explicit 205 places it numerically between
        /// ExportJob (203) and TextFile (500).
        /// </summary>
        PointerfileRole = 205
    }

    /// <summary>
    /// Undefined is 0 and so the default; Json, Xml and Binary follow as 1 to 3.
    /// </summary>
    public enum OutputType
    {
        Undefined,
        Json,
        Xml,
        Binary
    }

    /// <summary>
    /// Values are explicit from 0 to 20 with no gaps, and AsciiIndex at 0 is the default.
    /// </summary>
    public enum PhysicalIndexType
    {
        AsciiIndex = 0,
        LongIntegerIndex = 1,
        InvertedAsciiIndex = 2,
        Utf8Index = 3,
        InvertedUtf8Index = 4,
        AlphaNumericIndex = 5,
        DoubleMetaphoneIndex = 6,
        DoubleIndex = 7,
        StrippedIndex = 8,

        // members used by other generations of the callers
        Exact = 9,
        Synon = 10,
        Lexan = 11,
        Text = 12,
        Date = 13,
        Instype = 14,
        Taxterm = 15,
        SpecialOne = 16,
        SpecialTwo = 17,
        SpecialFour = 18,
        SpecialFive = 19,
        Comtrade = 20
    }

    /// <summary>
    /// Every member's number is explicit, 0 to 24 in declared order, so reordering the lines leaves
    /// the values unchanged.
    /// </summary>
    public enum PointerFileFieldNamesEnum
    {
        Pfnumber = 0,
        Owner = 1,
        Title = 2,
        Selectionstatement = 3,
        Sortstatement = 4,
        Printstatement = 5,
        HitCount = 6,
        Modification = 7,
        Creation = 8,
        LastRun = 9,
        Expires = 10,
        Caption = 11,
        FacsName = 12,
        Frequency = 13,
        Language = 14,
        PruneMode = 15,
        DeliveryMethod = 16,
        MailFormat = 17,
        Suspended = 18,
        Limit = 19,
        PrinterDestination = 20,
        Subject = 21,
        PfComment = 22,
        RandomizeStatement = 23,
        OutputFormat = 24
    }


    /// <summary>
    /// Codes are explicit and sparse, from 0 to 27. The two later members count on from
    /// AfterReadImportRecord, giving 28 and 29.
    /// </summary>
    public enum ReasonCodes
    {
        None = 0,
        BeforeDisplay = 1,
        BeforeEdit = 4,
        Print = 8,
        BeforeInput = 9,
        BeforeStorage = 11,
        BeforeDelete = 12,
        AfterStorage = 14,
        AfterDelete = 15,
        AfterFieldEdit = 21,
        AfterReadImportRecord = 27,

        // members used by other generations of the callers
        BeforeWriteSuggestName,
        JustBeforeWriteSuggestName
    }

    /// <summary>
    /// Backed by long so the flags can use bits 32 and 33. 1L &lt;&lt; 31 uses a long operand
    /// because 1 &lt;&lt; 31 in int is negative and would set every upper bit when widened to long.
    /// Each named option is one bit, so UpdateOnly | IgnoreGroups is 514.
    /// </summary>
    [Flags]
    public enum RecordProcessingOptions : long
    {
        None = 0,
        IgnoreUnresolvedLinkExceptions = 1,
        IgnoreGroups = 2,
        IgnoreUnkownDomainExceptions = 4,
        IgnoreMultipleLinkResolveExceptions = 8,
        IgnoreNilLinkRef = 16,
        IgnoreMergeFields = 32,
        PromoteMultiLingualFields = 64,
        IgnoreValidationErrors = 128,
        DoNotFillDefaults = 256,
        UpdateOnly = 512,
        IgnoreInheritedFields = 1024,
        KeepDirtyFields = 2048,
        DoNotRunStorageAdaplOnNestedWrite = 4096,
        DoNotResolveLinks = 8192,

        // members used by other generations of the callers
        DisableModificationAndCreationDate = 16384,
        DisablePreferredRecord = 32768,
        ExitLanguages = 65536,
        ForceLinksWhenDataIsProvided = 131072,
        IgnoreTagNotFoundErrors = 262144,
        NoEmptyLinkRefResets = 524288,
        NoGroupInitialization = 1048576,
        NoInheritance = 2097152,
        NoLinkRefLookup = 4194304,
        NoWriteJournalEntry = 8388608,
        NormalizedForGeneration = 16777216,
        ReadLinkedFields = 33554432,
        ReadLinkedRecordRaw = 67108864,
        UpdateFailWhenNoRecordIsFound = 134217728,
        UseFirstMatchingRecord = 268435456,
        Validated = 536870912,
        WithLinkedData = 1073741824,
        NoRegExForFld = 1L << 31,
        DontReorder = 1L << 32,
        NoRefCheck = 1L << 33
    }

    /// <summary>
    /// Built with shifts, BeforeEditAdapl is 1 and AfterEditAdapl is 2, so both together make 3.
    /// </summary>
    [Flags]
    public enum ScreenFieldValidationOptions
    {
        None = 0,
        BeforeEditAdapl = 1 << 0,
        AfterEditAdapl = 1 << 1
    }

    /// <summary>
    /// Values are explicit, from Undefined 0 up to Fax 3.
    /// </summary>
    public enum SdiDeliveryMethodType
    {
        Undefined = 0,
        Email = 1,
        Printer = 2,
        Fax = 3
    }

    /// <summary>
    /// NewRecords, DateModifiedChanged, None and NewOrChanged are 1 to 4. None is 3, not 0, so the
    /// default value is Undefined.
    /// </summary>
    public enum SdiPruningType
    {
        Undefined = 0,
        NewRecords = 1,
        DateModifiedChanged = 2,
        None = 3,
        NewOrChanged = 4,
    }

    /// <summary>
    /// Elvis has no value and follows Dataset at 4, so it is 5.
    /// </summary>
    public enum SearchKeyWord
    {
        NormalSearch = 0,
        All,
        Pointer,
        Profile,
        Dataset,

        // members used by other generations of the callers
        Elvis
    }

    /// <summary>
    /// The core operators 0 to 15 are explicit, and the members after Hierarchical count on from
    /// BroaderEqual 16 to EqualWith 35. None lands at 26, so default(SearchOperator) is Equals, not
    /// None.
    /// </summary>
    public enum SearchOperator
    {
        Equals = 0,
        Greater = 1,
        From = 2,
        Smaller = 3,
        To = 4,
        Contains = 5,
        /// <summary>
        /// "~FastSoundEx()"
        /// </summary>
        Phonetic = 6,
        /// <summary>
        /// ".."
        /// </summary>
        Generic = 7, //obsolete
        Narrower = 8, //in the thesaurus the term narrower than the starting term
        Broader = 9, //in the thesaurus the term broader than the starting term
        Equivalent = 10, //in the thesaurus a term that is equivalent with the starting term
        Related = 11, //in the thesaurus a term that is related to the starting term
        /// <summary>
        /// "!="
        /// </summary>
        NotEquals = 12,
        /// <summary>
        /// All records in the database that contain some value in the selected field
        /// </summary>
        All = 13,
        /// <summary>
        /// "~"
        /// </summary>
        Pseudonym = 14,
        /// <summary>
        /// ":"
        /// </summary>
        Hierarchical = 15,

        // members used by other generations of the callers
        BroaderEqual,
        ContainsWith,
        GreaterThanEqualWith,
        GreaterThanWith,
        LessThanWith,
        NotEqualWith,
        StartsNearWith,
        FirstWord,
        NarrowerAll,
        NarrowerEqual,
        None,
        RelatedTerm,
        RelevantEquals,
        RelevantWord,
        Segmented,
        SortEq,
        Stemmed,
        Word,
        UsedFor,
        EqualWith
    }

    /// <summary>
    /// None is 0 and the default; Expand is 1 and TopTerm is 2.
    /// </summary>
    public enum SearchSetFunctions
    {
        None,
        Expand,
        TopTerm,
    }

    /// <summary>
    /// AscendOnValue and DescendOnValue count on from Descending at 3, giving 4 and 5.
    /// </summary>
    public enum SortOrderType
    {
        Undefined = 0,
        Unsorted,
        Ascending,
        Descending,

        // members used by other generations of the callers
        AscendOnValue,
        DescendOnValue
    }

    /// <summary>
    /// Ascending is 0 and Descending 1 here, while SortSequenceEnum uses None 0, Asc 1 and Desc 2,
    /// so a plain cast between the two shifts the meaning.
    /// </summary>
    public enum SortSequence
    {
        Ascending = 0,
        Descending = 1
    }

    public enum SortSequenceEnum
    {
        None = 0,
        Asc = 1,
        Desc = 2
    }

    /// <summary>
    /// Version63 to Version66M are 0 to 3, and each later name aliases one of them, so V2 equals
    /// Version66 (2) and V3 equals Version66M (3). SqlStructureVersion1 has no value and follows
    /// V3, so it is 4.
    /// </summary>
    public enum SqlStructureVersionEnum
    {
        Version63,
        Version64,
        Version66,
        Version66M,

        // members used by other generations of the callers, in the same order
        OriginalVersion = Version63,
        WordListWithLanguage = Version64,
        PointerTableHasCreationModificationDate = Version66,
        V2 = Version66,
        PointerHitListTableHasMetaData = Version66M,
        V3 = Version66M,
        SqlStructureVersion1
    }

    /// <summary>
    /// Undefined at 0 is the default, and each status has a fixed explicit number from 1 to 6.
    /// </summary>
    public enum TermStatus
    {
        Undefined = 0,
        ApprovedPrefferedTerm = 1,
        ApprovedNonPreferredTerm = 2,
        ForcedTerm = 3,
        ObsoleteTerm = 4,
        RejectedTerm = 5,
        Group = 6
    }

    /// <summary>
    /// The enum has no [Flags] attribute: Left | Right gives 3, which no member names.
    /// </summary>
    public enum Truncate
    {
        None = 0,
        Left = 1,
        Right = 2,
    }

    /// <summary>
    /// EnumMember sets the text the data-contract serializer writes for each member; SMS is written
    /// as "Sms", and the others as their own names.
    /// </summary>
    public enum TwoFactorMethod
    {
        [EnumMember(Value = "None")] None,
        [EnumMember(Value = "Email")] Email,
        [EnumMember(Value = "MobileApp")] MobileApp,
        [EnumMember(Value = "Sms")] SMS
    }

    /// <summary>
    /// ActiveDirectory is 0 and Database 1, unlike AuthenticationType, where ActiveDirectory is 3.
    /// </summary>
    public enum WebAuthenticationType
    {
        ActiveDirectory,
        Database
    }
}
