namespace Pelnemex.Setup.Exceptions
{
    using System;
    using System.IO;
    using Pelnemex.Constants;
    using Pelnemex.Interfaces;
    using Pelnemex.Setup.Constants;

    /// <summary>
    /// class DuplicateIndexNameException : Exception
    /// </summary>
    internal class DuplicateIndexNameException : Exception
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateIndexNameException" /> class.
        /// Informational only, index won't be used. Not an error.
        /// </summary>
        /// <param name="indexInfo">The first index info.</param>
        /// <param name="indexInfo2">The conflicting index info.</param>
        public DuplicateIndexNameException(IIndexInfo indexInfo, IIndexInfo indexInfo2)
            : base("Duplicate index table name found in database <" + indexInfo.DatabaseInfo.BaseName
                                    + ">: " + indexInfo.IndexName + ", index tags: "
                                    + indexInfo.FirstIndexTag + " and "
                                    + indexInfo2.FirstIndexTag)
        {
            // The message is built in the base constructor from both arguments, so indexInfo, its
            // DatabaseInfo and indexInfo2 must all be non-null, or construction itself throws.
            this.IndexInfo = indexInfo;
            this.IndexInfo2 = indexInfo2;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the index info.
        /// </summary>
        /// <value>The index info.</value>
        public IIndexInfo IndexInfo { get; private set; }

        /// <summary>
        /// Gets the index info2.
        /// </summary>
        /// <value>The index info2.</value>
        public IIndexInfo IndexInfo2 { get; private set; }

        #endregion Properties
    }

    /// <summary>
    /// An Exception to mark a problem with the internal links recursion in PelneMex.
    /// </summary>
    public class PelnemexObjectInconsistentInternalLinksSetupException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="PelnemexObjectInconsistentInternalLinksSetupException"/> class.
        /// </summary>
        public PelnemexObjectInconsistentInternalLinksSetupException()
        {
        }
    }

    /// <summary>
    /// class PelnemexObjectLoadException : Exception
    /// </summary>
    public class PelnemexObjectLoadException : Exception
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PelnemexObjectLoadException" /> class.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="message">The message.</param>
        public PelnemexObjectLoadException(string objectName, string fileName, string message)
            : base("Pelnemex object file " + objectName + " cannot be loaded: " + message +
                   " for " + fileName)
        {
            // The base message puts the object name first and the file last, for example "Pelnemex
            // object file X cannot be loaded: bad header for x.dat".
            this.FileName = fileName;
            this.ObjectName = objectName;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public string ObjectName { get; private set; }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; private set; }
        
        #endregion Properties
    }

    /// <summary>
    /// An Exception to mark duplicates in linkref tags.
    /// </summary>
    public class DuplicateLinkRefException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// class.
        /// </summary>
        public DuplicateLinkRefException(IFieldInfo fieldInfo)
            : base(string.Format("Link ref '{0}' already used for linked field '{1}'", fieldInfo.LinkRefTag, fieldInfo))
        {
        }
    }

    /// <summary>
    /// Used when a field name is not found.
    /// </summary>
    public class FieldNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// class.
        /// </summary>
        /// <param name="fieldName">Name of the field not found.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="datasetName">Name of the dataset.</param>
        public FieldNotFoundException(string fieldName, string databaseName, string datasetName = null)
            : base(string.Format("Field name '{0}' not found in '{1}'", fieldName, databaseName))
        {
            // datasetName is optional and is left out of the base message; only the Message
            // override below appends it.
            this.FieldName = fieldName;
            this.DatabaseName = databaseName;
            this.DatasetName = datasetName;
        }

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public string FieldName { get; private set; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; private set; }

        /// <summary>
        /// Gets the name of the dataset.
        /// </summary>
        /// <value>The name of the dataset.</value>
        public string DatasetName { get; private set; }

        /// <summary>
        /// Gets the exception message.
        /// </summary>
        /// <value>The message.</value>
        public override string Message
        {
            get
            {
                // The message is rebuilt on every read. Field "title", database "books" and
                // dataset "loans" give "Field name 'title' not found in 'books', dataset 'loans'".
                // A null, empty or whitespace dataset adds nothing.
                string message = string.Format("Field name '{0}' not found in '{1}'", this.FieldName, this.DatabaseName);

                if (!string.IsNullOrWhiteSpace(this.DatasetName))
                {
                    message += string.Format(", dataset '{0}'", this.DatasetName);
                }

                return message;
            }
        }
    }

    /// <summary>
    /// class IllegalObjectException : Exception
    /// </summary>
    public class IllegalObjectException : Exception
    {
        #region Private Fields

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.ObjectType" />
        /// </summary>
        private readonly object objectType = unchecked((ObjectType)(-1));

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.Address" />
        /// </summary> 
        private readonly long address;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.PreviousObjectType" />
        /// </summary> 
        private readonly object previousObjectType = unchecked((ObjectType)(-1));

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.PathName" />
        /// </summary>
        private readonly string pathName;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.LastElementCount" />
        /// </summary>
        private readonly int lastElementCount;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.PointerObjectType" />
        /// </summary>
        private readonly PointerFileObjectType pointerObjectType = PointerFileObjectType.VoidObject;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.Exceptions.IllegalObjectException.PreviousPointerObjectType" />
        /// </summary>
        private readonly PointerFileObjectType previousPointerObjectType = PointerFileObjectType.VoidObject;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IllegalObjectException" /> class.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="address">The address.</param>
        /// <param name="pathName">Name of the path.</param>
        /// <param name="previousObjectType">Type of the previous object.</param>
        /// <param name="lastElementCount">The last element count.</param>
        public IllegalObjectException(object objectType, long address, string pathName, object previousObjectType, int lastElementCount)
        {
            // This constructor leaves both pointer types at VoidObject. objectType must hold a
            // boxed ObjectType, because Message unboxes it to ObjectType and any other boxed type
            // throws there.
            this.objectType = objectType;
            this.address = address;
            this.pathName = pathName;
            this.previousObjectType = previousObjectType;
            this.lastElementCount = lastElementCount;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IllegalObjectException" /> class.
        /// </summary>
        /// <param name="pointerObjectType">Type of the pointer object.</param>
        /// <param name="address">The address.</param>
        /// <param name="pathName">Name of the path.</param>
        /// <param name="previousPointerObjectType">Type of the previous pointer object.</param>
        /// <param name="lastElementCount">The last element count.</param>
        public IllegalObjectException(PointerFileObjectType pointerObjectType, long address, string pathName, PointerFileObjectType previousPointerObjectType, int lastElementCount)
        {
            // The object types keep their -1 default, which is how Message knows to report the
            // pointer types instead.
            this.pointerObjectType = pointerObjectType;
            this.address = address;
            this.previousPointerObjectType = previousPointerObjectType;
            this.pathName = pathName;
            this.lastElementCount = lastElementCount;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the exception message containing information about the illegal object.
        /// </summary>
        /// <value>The message.</value>
        public override string Message
        {
            get
            {
                string s = "Illegal object type detected: [";

                // -1 is the sentinel for "no object type given", which only happens when the
                // pointer-type constructor is used.
                if ((ObjectType)this.objectType != unchecked((ObjectType)(-1)))
                {
                    s += this.objectType;
                }
                else
                {
                    s += this.pointerObjectType;
                }

                // The newline splits the message into two lines: the offending object with its
                // location, then the last valid object.
                s += "] at location " + this.address + " in file " + this.pathName + "\n";
                s += "Last valid object type was: [";

                // The current object type also chooses which previous type to print, since both
                // always come from the same constructor.
                if ((ObjectType)this.objectType != unchecked((ObjectType)(-1)))
                {
                    s += this.previousObjectType;
                }
                else
                {
                    s += this.previousPointerObjectType;
                }

                s += "], with an element count of: " + this.lastElementCount + ".";
                return s;
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// An Exception to mark a wrong magic number in symbol/index file.
    /// </summary>
    public class InvalidMagicException : Exception
    {
        #region Private Fields

        /// <summary>
        /// Holds the <see cref="P:Pelnemex.Setup.Exceptions.InvalidMagicException.Magic" />.
        /// </summary>
        private readonly MagicNumber magic;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidMagicException" /> class.
        /// </summary>
        /// <param name="magic">
        /// <para>The Pelnemex magic number causing the error.</para> 
        /// <para>Pelnemex.Setup.Constants.MagicNumber: Represents all magic numbers in PelneMex.</para>
        /// </param>
        /// <param name="fileName">
        /// <para>The file name for the file which contains the wrong magic number.</para>
        /// <para>System.String: A string representing the file name for the file which contains the wrong magic number.</para>
        /// </param>
        public InvalidMagicException(MagicNumber magic, string fileName)
        {
            // No message is passed to the base class; the text exists only through the Message
            // override.
            this.magic = magic;
            this.FileName = fileName;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the exception message for this instance.
        /// </summary>
        /// <value>The message.</value>
        public override string Message
        {
            get
            {
                // The magic is printed twice, as its enum name and as a short in hex without
                // prefix. For example, 255 shows as FF and -1 as FFFF.
                return string.Format("information: File corrupt, invalid Magic number found {0} ({1:X}) in file {2}.", this.magic, (short)this.magic, this.FileName);
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Used when a possible problem with a group or field name
    /// </summary>
    public class InvalidNameException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// class.
        /// </summary>
        /// <param name="name">The invalid name</param>
        /// <param name="database">The database name.</param>
        /// <param name="language">The language.</param>
        public InvalidNameException(string name, string database, string language)
            : base("Invalid group or field name '" + name + "' in database '" + database + "'" +
            (string.IsNullOrWhiteSpace(language) ? string.Empty : " language: '" + language + "'"))
        {
            // These setters are public, but the base message is fixed at construction, so later
            // changes do not show in Message. Name "x", database "books" and language "en" give
            // "Invalid group or field name 'x' in database 'books' language: 'en'"; a blank
            // language drops the last part.
            this.Name = name;
            this.Database = database;
            this.Language = language;
        }

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string Database { get; set; }

        /// <summary>
        /// Gets the name of the language.
        /// </summary>
        /// <value>The name of the language.</value>
        public string Language { get; set; }
    }

    /// <summary>
    /// Exception thrown when an exception is thrown in the sql server.
    /// </summary>
    public class SqlDatabaseServerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// class.
        /// </summary>
        /// <param name="innerException">Name of the field not found.</param>
        public SqlDatabaseServerException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
