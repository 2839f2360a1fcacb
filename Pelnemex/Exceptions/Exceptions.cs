/*
 * Defines the exceptions the engine raises for search parsing, pointer file access, record locking
 * and existence, tag and field lookups, link resolution, user lookup and XML column support. Each
 * constructor formats a readable message from its arguments and passes it to its base. It then
 * copies those arguments into properties with private setters, so a catcher can read them without
 * parsing the message. Six types derive from SearchException, so a single catch of that type
 * handles them all.
 */
namespace Pelnemex.Exceptions {
    using Pelnemex.Constants;
    using Pelnemex.Interfaces;
    using System;
    using System.Net;

    /// <summary>
    /// Raised under SearchException rather than a write exception, so search-side handlers are the
    /// ones that see it.
    /// </summary>
    [Serializable]
    public class PointerFileNoWriteAccessException : SearchException {

        /// <summary>
        /// The message uses pfNumber's own string form, but PfNumber comes from Convert.ToInt32. A
        /// null gives 0 and "7" gives 7. A non-numeric string throws FormatException from inside
        /// this constructor.
        /// </summary>
        public PointerFileNoWriteAccessException(String database, Object pfNumber) : base(string.Format("No write access on pointer file '{0}' in database '{1}'.", pfNumber, database)) {
            this.Database = database;
            this.PfNumber = Convert.ToInt32(pfNumber);
        }

        public string Database { get; private set; }
        public int PfNumber { get; private set; }
    }

    [Serializable]
    public class PreferredTermSubstitutionException : DatabaseWriteException {
        /// <summary>
        /// The base call runs before any field is set, so CreateMessage must be static. A null
        /// fieldInfo fails there, before the properties are reached.
        /// </summary>
        public PreferredTermSubstitutionException(IFieldInfo fieldInfo, int occ, string term)
            : base(CreateMessage(fieldInfo, occ, term)) {
            this.Field = fieldInfo.InvariantName;
            this.Occ = occ;
            this.Term = term;
        }

        /// <summary>
        /// With InvariantName "title", occ 2 and data "x", this yields "Preferred term substitution
        /// error for: title[2]=x".
        /// </summary>
        private static string CreateMessage(IFieldInfo fieldInfo, int occ, string data) {
            return string.Format("Preferred term substitution error for: {0}[{1}]={2}",
                fieldInfo.InvariantName, occ, data);
        }

        public string Field { get; private set; }
        public int Occ { get; private set; }
        public string Term { get; private set; }
    }

    /// <summary>
    /// The message describes a failed lock attempt, while RecordLockedException describes a failed
    /// write. Note that this constructor takes lockUser before priref, and that one takes priref
    /// before lockOwner.
    /// </summary>
    [Serializable]
    public class RecordAlreadyLockedException : DatabaseWriteException {
        public RecordAlreadyLockedException(string database, string user, string lockUser, int priref)
            : base(string.Format("User '{0}' attempts to lock record, with priref '{1}' in database '{2}' but the record is already locked by '{3}'",
            user, priref, database, lockUser)) {
            this.Database = database;
            this.User = user;
            this.LockUser = lockUser;
            this.Priref = priref;
        }

        public string Database { get; private set; }
        public string User { get; private set; }
        public string LockUser { get; private set; }
        public int Priref { get; private set; }
    }

    /// <summary>
    /// Unlike its neighbours, this derives from PelnemexDatabaseException, so catches aimed at
    /// write or engine exceptions do not intercept it.
    /// </summary>
    [Serializable]
    public class RecordDoesNotExistException : PelnemexDatabaseException {
        public RecordDoesNotExistException(string database, int priref)
            : base(string.Format("Record with priref '{0}' does not exist in database '{1}'", priref, database)) {
            this.Database = database;
            this.Priref = priref;
        }

        public string Database { get; private set; }
        public int Priref { get; private set; }
    }

    [Serializable]
    public class RecordLockedException : DatabaseWriteException {
        public RecordLockedException(string database, string user, int priref, string lockOwner)
            : base(string.Format("User '{0}' attempted to write record with priref '{1}' in database '{2}' but the record is locked by '{3}'.",
            user, priref, database, lockOwner)) {
            this.Database = database;
            this.User = user;
            this.Priref = priref;
            this.LockOwner = lockOwner;
        }

        public string Database { get; private set; }
        public string User { get; private set; }
        public int Priref { get; private set; }
        public string LockOwner { get; private set; }
    }

    [Serializable]
    public class RecordLockException : DatabaseEngineException {
        /// <summary>
        /// The message is built by concatenation, so a null user shows as empty text, for example
        /// "user=, priref=5, database=db".
        /// </summary>
        public RecordLockException(string database, string user, int priref) : base("Record lock request failed: user=" + user + ", priref=" + priref + ", database=" + database) {
            this.Database = database;
            this.User = user;
            this.Priref = priref;
        }
        /// <summary>
        /// This overload never sets User, so User stays null on instances built here.
        /// </summary>
        public RecordLockException(string database, int priref) : base("Record lock request failed: priref=" + priref + ", database=" + database) {
            this.Database = database;
            this.Priref = priref;
        }
        public string Database { get; private set; }
        public string User { get; private set; }
        public int Priref { get; private set; }
    }

    /// <summary>
    /// Shared base for parse and search failures. It only forwards the message and adds no
    /// properties.
    /// </summary>
    [Serializable]
    public class SearchException : Exception {
        public SearchException(string message) : base(message) { }
    }

    [Serializable]
    public class SearchFieldIsNotMultiLingualException : Exception {
        /// <summary>
        /// The message formats fieldInfo itself through its ToString, whereas
        /// TagIsNotMultilingualException uses fieldInfo.Name.
        /// </summary>
        public SearchFieldIsNotMultiLingualException(IFieldInfo fieldInfo, string language)
            : base(string.Format("Field '{0}' is not multilingual, requestedLanguage = '{1}'", fieldInfo, language)) {
            this.FieldInfo = fieldInfo;
            this.Language = language;
        }
        public IFieldInfo FieldInfo { get; private set; }
        public string Language { get; private set; }
    }

    [Serializable]
    public class TagIsEmptyException : Exception {
        /// <summary>
        /// databaseInfo.BaseName is read during the base call, so a null databaseInfo throws
        /// NullReferenceException instead of this exception.
        /// </summary>
        public TagIsEmptyException(IPelnemexDatabaseInfo databaseInfo, string property)
            : base(string.Format("Tag for propery '{0}' is empty in database '{1}'", property, databaseInfo.BaseName)) {
            this.Database = databaseInfo;
            this.Property = property;
        }
        public string Property { get; private set; }
        public IPelnemexDatabaseInfo Database { get; private set; }
    }

    [Serializable]
    public class TagIsNotMultilingualException : Exception {
        /// <summary>
        /// Both fieldInfo and databaseInfo are dereferenced while the message is built, so neither
        /// may be null.
        /// </summary>
        public TagIsNotMultilingualException(IFieldInfo fieldInfo, IPelnemexDatabaseInfo databaseInfo) :
            base(string.Format("Field '{0}' is not multilingual in database '{1}'",
            fieldInfo.Name, databaseInfo.BaseName)) {
            this.FieldInfo = fieldInfo;
            this.DatabaseInfo = databaseInfo;
        }

        public IFieldInfo FieldInfo { get; private set; }
        public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }
    }

    /// <summary>
    /// The three overloads add detail step by step. Properties that an overload does not take keep
    /// their defaults: DatabaseInfo stays null and Priref stays 0.
    /// </summary>
    [Serializable]
    public class TagNotFoundException : Exception {
        public TagNotFoundException(string tag) : base(string.Format("Tag '{0}' not found", tag)) {
            this.Tag = tag;
        }
        public TagNotFoundException(string tag, IPelnemexDatabaseInfo databaseInfo) :
            base(string.Format("Tag '{0}' not found in database '{1}'", tag, databaseInfo.BaseName)) {
            this.Tag = tag;
            this.DatabaseInfo = databaseInfo;
        }
        /// <summary>
        /// With tag "abc", BaseName "books" and priref 12, the message reads "Tag 'abc' not found
        /// in database 'books' in record '12'".
        /// </summary>
        public TagNotFoundException(string tag, IPelnemexDatabaseInfo databaseInfo, int priref) :
            base(string.Format("Tag '{0}' not found in database '{1}' in record '{2}'",
            tag, databaseInfo.BaseName, priref)) {
            this.Tag = tag;
            this.DatabaseInfo = databaseInfo;
            this.Priref = priref;
        }

        public string Tag { get; private set; }
        public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }
        public int Priref { get; private set; }
    }

    [Serializable]
    public class TagNotIndexedException : DatabaseEngineException {
        /// <summary>
        /// Only BaseName appears in the message, but the whole database object is kept for the
        /// catcher.
        /// </summary>
        public TagNotIndexedException(string tag, IPelnemexDatabaseInfo database)
            : base(string.Format("Tag '{0}' in database '{1}' is not indexed.",
                tag, database.BaseName)) {
            this.Tag = tag;
            this.Database = database;
        }
        public string Tag { get; private set; }
        public IPelnemexDatabaseInfo Database { get; private set; }
    }

    public class TripleIfInformationException : Exception {
        /// <summary>
        /// A public field rather than a property. It is set only by the status-code constructor and
        /// stays at its default value otherwise.
        /// </summary>
        public HttpStatusCode StatusCode;

        public TripleIfInformationException(HttpStatusCode statusCode, string url) :
            base($"Error receiving iiif information httpcode:'{statusCode}' url: '{url}'") {
            this.StatusCode = statusCode;
            // Message is a getter-only override, so it can be assigned only here. This line copies
            // the formatted base text so that Message returns the full string.
            this.Message = base.Message;
            Url = url;
        }

        public TripleIfInformationException(string message, string url) : base($"Error receiving iiif information message:'{message}' url: '{url}'") {
            // Here Message keeps the raw message alone. With "timeout" and url "u", Message is
            // "timeout", while the text given to the base is "Error receiving iiif information
            // message:'timeout' url: 'u'".
            this.Message = message;
            Url = url;
        }

        /// <summary>
        /// Url is static, so each constructor call overwrites the single value that every instance
        /// reads.
        /// </summary>
        public static string Url { get; set; }

        public override string Message { get; }

    }

    [Serializable]
    public class UnexpectedEndOfStatementException : SearchException {
        /// <summary>
        /// Takes no arguments, since the only fact it reports is that input ended where more tokens
        /// were required.
        /// </summary>
        public UnexpectedEndOfStatementException() : base("Unexpected end of search statement.") { }
    }

    [Serializable]
    public class UnexpectedTokenException : SearchException {
        public UnexpectedTokenException(string expected, string received) : base(string.Format("Unexpected token, expected '{0}' instead of '{1}'.", expected, received)) {
            this.Expected = expected;
            this.Received = received;
        }

        public string Expected { get; private set; }
        public string Received { get; private set; }
    }

    [Serializable]
    public class UnImplementedBooleanOperatorException : SearchException {
        /// <summary>
        /// The operator appears in the message through its enum name, and Op keeps the typed value
        /// for the catcher.
        /// </summary>
        public UnImplementedBooleanOperatorException(BooleanOperator op) : base(string.Format("Unimplemented boolean operator '{0}' found.", op)) {
            this.Op = op;
        }

        public BooleanOperator Op { get; private set; }
    }

    [Serializable]
    public class UnImplementedCompareOperatorException : SearchException {
        public UnImplementedCompareOperatorException(SearchOperator op) : base(string.Format("Unimplemented compare operator '{0}' found.", op)) {
            this.Op = op;
        }

        public SearchOperator Op { get; private set; }
    }

    [Serializable]
    public class UnImplementedSearchLeafException : SearchException {
        /// <summary>
        /// The leaf is accepted as ISearchOnFieldLeaf but stored as object, so readers must cast
        /// SearchLeaf to use its members.
        /// </summary>
        public UnImplementedSearchLeafException(ISearchOnFieldLeaf searchLeaf) : base(string.Format("Unimplemented search leaf '{0}' detected.", searchLeaf)) {
            this.SearchLeaf = searchLeaf;
        }
        public object SearchLeaf { get; private set; }
    }

    [Serializable]
    public class UniqueKeyExpiredException : Exception {
        /// <summary>
        /// Carries only a fixed message and no data about which key expired.
        /// </summary>
        public UniqueKeyExpiredException() : base("This key has expired, request a new one") { }
    }


    [Serializable]
    public class UnrecognizedOpCodeException : AdaplException {
        /// <summary>
        /// Formats the opcode and ip into one string and chains to the message-only overload, so
        /// both paths reach the base the same way.
        /// </summary>
        public UnrecognizedOpCodeException(string operation, string ip) : this(string.Format("Unrecognized opcode={0} @ip: {1}", operation, ip)) { }
        public UnrecognizedOpCodeException(string message) : base(message) { }
    }

    [Serializable]
    public class UnresolvedLinkException : Exception {

        /// <summary>
        /// Domain is not set by this overload and stays null.
        /// </summary>
        public UnresolvedLinkException(string databaseName, int priref, string tag, int occ, string data) :
            base(string.Format("Unresolved link in '{0}' for record '{1}', {2}[{3}]={4}", databaseName, priref, tag, occ, data)) {
            this.DatabaseName = databaseName;
            this.Priref = priref;
            this.Tag = tag;
            this.Occ = occ;
            this.FieldData = data;
        }

        /// <summary>
        /// Adds the domain to the message as a trailing domain='...' part. Otherwise it records the
        /// same five values as the shorter overload.
        /// </summary>
        public UnresolvedLinkException(string databaseName, int priref, string tag, int occ, string data, string domain) :
            base(string.Format("Unresolved link in '{0}' for record '{1}', {2}[{3}]={4}, domain='{5}'", databaseName, priref, tag, occ, data, domain)) {
            this.DatabaseName = databaseName;
            this.Priref = priref;
            this.Tag = tag;
            this.Occ = occ;
            this.FieldData = data;
            this.Domain = domain;
        }
        public string DatabaseName { get; private set; }
        public int Priref { get; private set; }
        public string Tag { get; private set; }
        public int Occ { get; private set; }
        public string FieldData { get; private set; }
        public string Domain { get; private set; }
    }

    [Serializable]
    public class UserNotFoundException : Exception {
        public UserNotFoundException(string user) : base(string.Format("User '{0}' not found", user)) {
            this.User = user;
        }
        public string User { get; private set; }
    }

    [Serializable]
    public class XmlColumnsRequiredException : DatabaseEngineException {
        /// <summary>
        /// Takes no arguments, because the requirement it reports applies to the whole database.
        /// </summary>
        public XmlColumnsRequiredException() : base("To enable thesaurus related searches on a database, the database needs to contain XML columns") { }
    }

    [Serializable]
    public class XmlTypeNotSupportedException : DatabaseEngineException {
        /// <summary>
        /// xmlType and function appear only in the message. No property keeps them, so a catcher
        /// must read the text.
        /// </summary>
        public XmlTypeNotSupportedException(PelnemexXmlType xmlType, string function) : base($"The type of xml : '{xmlType}' is not supported for function '{function}'") {
        }
    }
}
