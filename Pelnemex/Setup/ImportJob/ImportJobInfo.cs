/*
 * Holds the settings of one data import job and stores them in a binary file with the ".imp"
 * extension through the inherited ioAdapter, together with a list of source-to-destination tag
 * mappings. Each setting's setter stores the value, raises OnObjectChanged and raises elementCount
 * so that the field's position is written. Writer emits one ImportJob record, whose leading count
 * says how many positional fields follow, then one ImportTagPair record per mapping. Reader walks
 * the same records until the stream ends and reads only as many fields as each record's count
 * announces, so a shorter record leaves later fields at their field defaults. Edits to a pair
 * reach the job as change notifications through ImportJobInfo_ObjectChanged.
 */
#region Using directives

using System;
using System.IO;

using Pelnemex.Interfaces;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Exceptions;
using Pelnemex.AddOn;
using Pelnemex.Setup.Delegates;

#endregion

namespace Pelnemex.Setup.ImportJob
{

    /// <summary>
    /// Configuration for importing data
    /// </summary>
    [Serializable]
    public class ImportJobInfo : PelnemexJob
    {
        /// <summary>
        /// Exclusive access to database
        /// </summary>
        public bool ExclusiveAccess { get ; set ; }

        /// <summary>
        /// .imp
        /// </summary>
        public override string Extension { get { return ".imp"; } }

        /// <summary>
        /// Deletes the configuration
        /// </summary>
        public override void Delete()
        {
            // Checks for the file first, so deleting a job whose file was never written does
            // nothing instead of asking the adapter to remove a missing file.
            if (ioAdapter.FileExists (PhysicalPath))
                ioAdapter.DeleteFile (PhysicalPath);
        }

        #region Properties

        /// <summary>
        /// Backing fields for the stored settings. Reader fills them directly and raises no change
        /// events, while the public setters do notify. ExclusiveAccess above is not among them and
        /// is neither written to nor read from the file.
        /// </summary>
        private string inputFile;
        private string destinationDirectory;
        private string destinationDatabase;
        private string destinationDataset;
        private InputFileType inputFileType;
        private string updateTag;
        private bool addNewRecords;
        private ClearUpdateRecord deleteOldTags;
        private bool processLinks;
        /// <summary>
        /// Read and written at position 9 of the job record, so it survives a load and save cycle,
        /// but no property in this class exposes it.
        /// </summary>
        private string inputCharacterSet;
        /// <summary>
        /// Stored at position 11. Position 10 has no field in either Reader or Writer, so a count
        /// of 11 adds nothing beyond position 9.
        /// </summary>
        private int milestone;
        private bool ignorePriref;
        private string adapl;
        private bool clearDatabase;
        private int inputBufferSize;
        private int wordWrapLength;
        private bool forcingAlwaysAllowed;
        private bool importDatabaseFile;
        private bool reIndexAutomatically ;
        private bool reindexPrimary;
        private string recordOwner;
        private int updateLanguage;
        private int defaultLanguage;
        private bool processInternalLinks;
        private bool makeDefaultLanguageInvariant;
        private bool alwaysCreateNewDomainRecords;
        /// <summary>
        /// Initialised here so both constructors start with a list. The path constructor's Reader
        /// clears it before loading pairs.
        /// </summary>
        private ImportPairInfoList mappingList = new ImportPairInfoList();
        private string afterReadImportRecordAdapl;

        /// <summary>
        /// Input file
        /// </summary>
        public string InputFile
        {
            get { return inputFile; }
            set
            {
                // All setting setters follow this pattern. Only a real change notifies, and
                // elementCount is raised to one more than the field's position (InputFile is
                // position 2, so the count becomes at least 3) so that Writer includes it.
                // Math.Max never lowers a larger count.
                if (inputFile != value)
                {
                    inputFile = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 3 );
                }
            }
        }

        /// <summary>
        /// Output directory
        /// </summary>
        public string DestinationDirectory
        {
            get { return destinationDirectory; }
            set
            {
                // All three destination parts raise the count to 4 because Writer joins them into
                // the single string stored at position 3.
                if (destinationDirectory != value)
                {
                    destinationDirectory = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 4 );
                }
            }
        }

        /// <summary>
        /// Output database
        /// </summary>
        public string DestinationDatabase
        {
            get { return destinationDatabase; }
            set
            {
                if (destinationDatabase != value)
                {
                    destinationDatabase = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 4 );
                }
            }
        }

        /// <summary>
        /// Output dataset
        /// </summary>
        public string DestinationDataset
        {
            get { return destinationDataset; }
            set
            {
                if (destinationDataset != value)
                {
                    destinationDataset = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 4 );
                }
            }
        }

        /// <summary>
        /// Input type
        /// </summary>
        public InputFileType InputFileType
        {
            get { return inputFileType; }
            set
            {
                if (inputFileType != value)
                {
                    inputFileType = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 5 );
                }
            }
        }

        /// <summary>
        /// Update tag
        /// </summary>
        public string UpdateTag
        {
            get { return updateTag; }
            set
            {
                if (updateTag != value)
                {
                    updateTag = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 6 );
                }
            }
        }

        /// <summary>
        /// Add new records 
        /// </summary>
        public bool AddNewRecords
        {
            get { return addNewRecords; }
            set
            {
                if (addNewRecords != value)
                {
                    addNewRecords = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 7 );
                }
            }
        }

        /// <summary>
        /// Update old tags 
        /// </summary>
        public ClearUpdateRecord DeleteOldTags
        {
            get { return deleteOldTags; }
            set
            {
                if (deleteOldTags != value)
                {
                    deleteOldTags = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 8 );
                }
            }
        }

        /// <summary>
        /// Process links
        /// </summary>
        public bool ProcessLinks
        {
            get { return processLinks; }
            set
            {
                if (processLinks != value)
                {
                    processLinks = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 9 );
                }
            }
        }

        /// <summary>
        /// Import pairs
        /// </summary>
        public ImportPairInfoList MappingList
        {
            get { return mappingList; }
            // Replacing the list raises no change event and leaves elementCount alone. It also
            // does not attach the forwarding handler to the new list's pairs; SetEventHandlers
            // does that.
            set { mappingList = value; }
        }

        /// <summary>
        /// Size of the milestone
        /// </summary>
        public int MileStone
        {
            get { return milestone; }
            set
            {
                // Zero and negative values are ignored without error, so the milestone stays
                // positive once set. Position 11 gives a count of 12.
                if (value > 0 && milestone != value)
                {
                    milestone = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 12 );
                }
            }
        }

        /// <summary>
        /// Ignore priref while import
        /// </summary>
        public bool IgnorePriref
        {
            get { return ignorePriref; }
            set
            {
                if (ignorePriref != value)
                {
                    ignorePriref = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 13 );
                }
            }
        }

        /// <summary>
        /// ADAPL program
        /// </summary>
        public string Adapl
        {
            get { return adapl; }
            set
            {
                if (adapl != value)
                {
                    adapl = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 14 );
                }
            }
        }

        /// <summary>
        /// Clear database first
        /// </summary>
        public bool ClearDatabase
        {
            get { return clearDatabase; }
            set
            {
                if (clearDatabase != value)
                {
                    clearDatabase = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 15 );
                }
            }
        }

        /// <summary>
        /// Input buffer size
        /// </summary>
        public int InputBufferSize
        {
            get { return inputBufferSize; }
            set
            {
                // Negative sizes are ignored and zero is accepted. Writer stores this as a 16-bit
                // value, and the default of 32000 fits under the Int16 maximum of 32767.
                if (value >= 0 && inputBufferSize != value)
                {
                    inputBufferSize = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 16 );
                }
            }
        }

        /// <summary>
        /// Word wrap length while import
        /// </summary>
        public int WordWrapLength
        {
            get { return wordWrapLength; }
            set
            {
                // The same rule applies here: negatives are dropped, and 0 (the new-config
                // default) is kept.
                if (value >= 0 && wordWrapLength != value)
                {
                    wordWrapLength = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 17 );
                }
            }
        }

        /// <summary>
        /// Always forced
        /// </summary>
        public bool ForcingAlwaysAllowed
        {
            get { return forcingAlwaysAllowed; }
            set
            {
                if (forcingAlwaysAllowed != value)
                {
                    forcingAlwaysAllowed = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 18 );
                }
            }
        }

        /// <summary>
        /// Use database file without question while import
        /// </summary>
        public bool ImportDatabaseFile
        {
            get { return importDatabaseFile; }
            set
            {
                // The stored form of this flag is inverted: Writer writes 0 for true, and Reader
                // treats a stored 0 as true.
                if (importDatabaseFile != value)
                {
                    importDatabaseFile = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 19 );
                }
            }
        }

        /// <summary>
        /// Reindex secondary indices after import
        /// </summary>
        public bool ReIndexAutomatically
        {
            get { return reIndexAutomatically; }
            set
            {
                if (reIndexAutomatically != value)
                {
                    reIndexAutomatically = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 20 );
                }
            }
        }

        /// <summary>
        /// Reindex primary index after import
        /// </summary>
        public bool ReindexPrimary
        {
            get { return reindexPrimary; }
            set
            {
                if (reindexPrimary != value)
                {
                    reindexPrimary = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 21 );
                }
            }
        }

        /// <summary>
        /// Imported records should be owned by this account
        /// </summary>
        public string RecordOwner
        {
            get { return recordOwner; }
            set
            {
                if (recordOwner != value)
                {
                    recordOwner = value;
                    elementCount = Math.Max( elementCount, 22 );
                    OnObjectChanged( this );
                }
            }
        }

        /// <summary>
        /// Language code for lookup tables imported records
        /// </summary>
        public int UpdateLanguage
        {
            get { return updateLanguage; }
            set
            {
                // The two language codes are the only settings stored as 32-bit integers
                // (positions 22 and 23), unlike the 16-bit numbers used elsewhere in the record.
                if (updateLanguage != value)
                {
                    updateLanguage = value;
                    OnObjectChanged( this );
                    ElementCount = Math.Max( ElementCount, 23 );
                }
            }
        }

        /// <summary>
        /// Language code for lookup tables that donot specifiy a language
        /// </summary>
        public int DefaultLanguage
        {
            get { return defaultLanguage; }
            set
            {
                if (defaultLanguage != value)
                {
                    defaultLanguage = value;
                    OnObjectChanged( this );
                    ElementCount = Math.Max( ElementCount, 24 );
                }
            }
        }
        /// <summary>
        /// Stored at position 24. Records with fewer than 25 fields have no slot for it, so Reader
        /// copies ProcessLinks into it. A new config sets it to true, which keeps Writer's trimming
        /// from going below 25.
        /// </summary>
        public bool ProcessInternalLinks
        {
            get { return processInternalLinks; }
            set
            {
                if (processInternalLinks != value)
                {
                    processInternalLinks = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 25 );
                }
            }
        }

        /// <summary>
        /// DefaultLanguage = invariant for text searching languages
        /// </summary>
        public bool MakeDefaultLanguageInvariant
        {
            get { return makeDefaultLanguageInvariant; }
            set
            {
                if (value != makeDefaultLanguageInvariant)
                {
                    makeDefaultLanguageInvariant = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 26 );
                }
            }
        }

        /// <summary>
        /// Always use the logic for creating new domain record in stead of copy existing with the same proposed name
        /// </summary>
        public bool AlwaysCreateNewDomainRecords
        {
            get { return alwaysCreateNewDomainRecords; }
            set
            {
                if (value != alwaysCreateNewDomainRecords)
                {
                    alwaysCreateNewDomainRecords = value;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 27 );
                }
            }
        }

        /// <summary>
        /// Position 27 is the last job field. Writer keeps positions 21 to 27 only while this
        /// setting or one of the settings before it has a non-default value.
        /// </summary>
        public string AfterReadImportRecordAdapl
        {
            get { return afterReadImportRecordAdapl ; }
            set
            {
                if (value != afterReadImportRecordAdapl)
                {
                    afterReadImportRecordAdapl = value ;
                    OnObjectChanged( this );
                    elementCount = Math.Max( elementCount, 28 );
                }
            }
        }
        #endregion

        #region PelnemexImportJob creator

        /// <summary>
        /// Open a config and reads all the data
        /// </summary>
        public ImportJobInfo (string jobName, IIOAdapter ioAdapter) : base(ioAdapter)
        {
            // Builds the file path from the job name and loads the file at once, so the .imp file
            // is expected to exist. elementCount then comes from the file's ImportJob record.
            this.PhysicalPath = AddExtension (jobName, ".imp");
            Reader ();
        }

        /// <summary>
        /// Create a new config
        /// </summary>
        public ImportJobInfo (IIOAdapter ioAdapter) : base(ioAdapter)
        {
            // Starts at 21 so that positions 0 to 20 are always written; the setter calls below
            // can only raise it. Traced through: ProcessInternalLinks = true raises it to 25 and
            // RecordOwner = "" (which differs from null) to 22. UpdateLanguage = 0 equals the
            // field's default and changes nothing, so a fresh job ends with a count of 25.
            elementCount = 21 ;

            // The fields assigned directly here skip the setters. From InputFile on, the setters
            // are used, and each fires OnObjectChanged when the value differs from the field's
            // default.
            pelnemexFileIoCharacterSet = CharacterSet.Ansi ;
			pelnemexObjectName = string.Empty;
			jobDescription = string.Empty;
			InputFile = string.Empty;
			DestinationDirectory = string.Empty ;
			DestinationDatabase = string.Empty ;
			DestinationDataset = string.Empty ;
            InputFileType = InputFileType.PelnemexTaggedFile;
			UpdateTag = string.Empty;
			AddNewRecords = true;
			DeleteOldTags = Setup.Constants.ClearUpdateRecord.No;
			ProcessLinks = true;
            ProcessInternalLinks = true;
			MileStone = 100;
			IgnorePriref = false;
			Adapl = string.Empty;
			ClearDatabase = false;
			InputBufferSize = 32000;
			WordWrapLength = 0;
			ForcingAlwaysAllowed = false;
			ImportDatabaseFile = true;
			ReIndexAutomatically = false;
			ReindexPrimary = false;
			RecordOwner = "";
            UpdateLanguage = 0;
            // The single "**" to "**" pair is the wildcard that ImportPairInfoList.GetMappedTag
            // uses to map every unmatched source tag to itself. No ObjectChanged handler is
            // attached to this pair here; SetEventHandlers attaches one.
            MappingList.Add( new ImportPairInfo ("**", "**"));
            OnObjectChanged( this );
        }

        #endregion

        #region Pelnemex Object

        /// <summary>
        /// Reads the data from a configfile
        /// </summary>
        public override void Reader()
        {
            // The reader is stored in the inherited binaryReader field for the duration of the
            // using block. Both the stream and the reader are disposed on exit, even if parsing
            // throws.
            using (Stream stream =
                ioAdapter.OpenFile (PhysicalPath, IOFileMode.Open, IOFileAccess.Read))
            using (binaryReader = new BinaryReader (stream))
            {
                // Resets to ANSI and clears the mappings first, so reloading the same object does
                // not append a second copy of every pair.
                pelnemexFileIoCharacterSet = CharacterSet.Ansi ;
                mappingList.Clear();
                Reader (binaryReader, pelnemexFileIoCharacterSet);
            }
        }

        /// <summary>
        ///  Read the buincary data
        /// </summary>
        public override void Reader (BinaryReader binaryReader, CharacterSet characterSet)
        {
            // readType and lastType, lastPos and missingElementCount track the current and
            // previous record's type, the current record's offset and the previous record's count.
            // They exist only to build the IllegalObjectException message when an unknown record
            // type appears.
            var readType = ObjectType.VoidObject;
            var lastType = ObjectType.VoidObject;
            var lastElementCount = 0;
            var lastPos = (long)0;
            var missingElementCount = 0;

            while (true)
            {
                // Only the type read is guarded. A stream that ends exactly at a record boundary
                // ends the loop normally, while one that ends inside a record lets
                // EndOfStreamException reach the caller.
                try
                {
                    lastPos = binaryReader.BaseStream.Position;
                    lastType = readType ;
                    readType = (ObjectType)binaryReader.ReadInt16 ();
                }
                catch (EndOfStreamException)
                {
                    break;
                }
                missingElementCount = lastElementCount ;
                // Every record carries its own count, which is read before dispatching on the
                // type.
                lastElementCount = binaryReader.ReadInt16 ();

                switch (readType)
                {
                    case ObjectType.ImportJob :
                        // Keeping the file's count means a later Writer rewrites at least the same
                        // positions. Only positions below that count are read; for example, a
                        // count of 9 reads positions 0 to 8 and leaves inputCharacterSet and
                        // everything after it untouched.
                        elementCount = lastElementCount;
                        if (lastElementCount > 0)
                            pelnemexObjectName = PelnemexFileIO.StringReader (binaryReader, characterSet);
                        if (lastElementCount > 1)
                            jobDescription = PelnemexFileIO.StringReader (binaryReader, characterSet);
                        if (lastElementCount > 2)
                            inputFile = PelnemexFileIO.StringReader (binaryReader, characterSet);
                        if (lastElementCount > 3)
                        {
                            // Position 3 is one combined string, and PelnemexPath splits it back
                            // into the directory, base name and dataset that Writer joined.
                            var path = new PelnemexPath( PelnemexFileIO.StringReader (binaryReader, characterSet) );
                            this.destinationDirectory = path.DirectoryPath ;
                            this.destinationDatabase  = path.BaseName ;
                            this.destinationDataset = path.CurrentDataset ;
                        }
                        if (lastElementCount > 4)
                            inputFileType = (InputFileType)binaryReader.ReadInt16 ();
                        if (lastElementCount > 5)
                            updateTag = PelnemexFileIO.StringReader (binaryReader, characterSet);
                        if (lastElementCount > 6)
                            addNewRecords = binaryReader.ReadInt16 () != 0;
                        if (lastElementCount > 7)
                            deleteOldTags = (ClearUpdateRecord)binaryReader.ReadInt16 ();
                        if (lastElementCount > 8)
                        {
                            processLinks = binaryReader.ReadInt16 () != 0;
							// Records with 9 to 24 fields carry only one link flag, so it also
							// seeds processInternalLinks. Position 24 overrides that value when
							// the record has 25 or more fields.
							this.processInternalLinks = processLinks ;
                        }
                        if (lastElementCount > 9)
                            inputCharacterSet = PelnemexFileIO.StringReader (binaryReader, characterSet);
						// Position 10 is skipped; nothing is read for it.
						if (lastElementCount > 11)
							milestone = binaryReader.ReadInt16();
						if (lastElementCount > 12)
							ignorePriref = binaryReader.ReadInt16() != 0;
						if (lastElementCount > 13)
							adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
						if (lastElementCount > 14)
							clearDatabase = binaryReader.ReadInt16() != 0;
						if (lastElementCount > 15)
							inputBufferSize = binaryReader.ReadInt16();
						if (lastElementCount > 16)
							wordWrapLength = binaryReader.ReadInt16();
						if (lastElementCount > 17)
							forcingAlwaysAllowed = binaryReader.ReadInt16() != 0;
						// The flag is inverted: a stored 0 means true, matching Writer's
						// 0-for-true encoding at position 18.
						if (lastElementCount > 18)
							importDatabaseFile = binaryReader.ReadInt16() == 0;
						if (lastElementCount > 19)
							reIndexAutomatically = binaryReader.ReadInt16() != 0;
						if (lastElementCount > 20)
							reindexPrimary = binaryReader.ReadInt16() != 0;
						if (lastElementCount > 21)
							recordOwner = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        // These are 32-bit reads, matching Writer's int writes for positions 22
                        // and 23.
                        if (lastElementCount > 22)
                            updateLanguage = binaryReader.ReadInt32();
                        if (lastElementCount > 23)
                            defaultLanguage = binaryReader.ReadInt32();
                        if (lastElementCount > 24)
                            processInternalLinks = binaryReader.ReadInt16() != 0;
                        if (lastElementCount > 25)
                            makeDefaultLanguageInvariant = binaryReader.ReadInt16() != 0;
                        if (lastElementCount > 26)
                            alwaysCreateNewDomainRecords = binaryReader.ReadInt16() != 0;
                        // elementCount was set to lastElementCount at the start of this case, so
                        // this test behaves the same as the others.
                        if (elementCount > 27)
                            afterReadImportRecordAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        break;

                    case ObjectType.ImportTagPair :
                        var importPairInfo = new ImportPairInfo ();
                        // The pair's Reader uses ElementCount to decide how many of its fields to
                        // read, so the count must be set before calling it. The handler makes
                        // later edits to this pair mark the job as changed.
                        importPairInfo.ElementCount = lastElementCount ;
                        importPairInfo.ObjectChanged += new ObjectChangedDelegate (ImportJobInfo_ObjectChanged);
                        importPairInfo.Reader(binaryReader, characterSet);
                        mappingList.Add (importPairInfo);
                        break;

                    default :
                        // Any other record type stops the load. The exception reports the bad
                        // type, its stream offset, the file path, and the previous record's type
                        // and count.
                        throw new IllegalObjectException ((object)readType, lastPos, PhysicalPath, (object)lastType, missingElementCount);
                }
            }
        }

		/// <summary>
		/// Forwards a pair's change notification with the job itself as the sender.
		/// </summary>
		private void ImportJobInfo_ObjectChanged(object sender)
		{
            OnObjectChanged (this);
		}

        /// <summary>
        /// Writes the content to a configfile
        /// </summary>
        public override void Writer()
        {
            // IOFileMode.Create writes the file from scratch. Modified is cleared only after the
            // job and all its pairs have been written without an exception.
            using (Stream stream = ioAdapter.OpenFile (PhysicalPath, IOFileMode.Create, IOFileAccess.Write))
            using (var binaryWriter = new BinaryWriter (stream))
            {
                Writer (binaryWriter, pelnemexFileIoCharacterSet);
                Modified = false;
            }
        }

        /// <summary>
        /// Writes the binary data 
        /// </summary>
        public override void Writer (BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // Each record is laid out as an Int16 type code, an Int16 field count, and then the
            // fields by position.
            binaryWriter.Write ((Int16)ObjectType.ImportJob);

            // Trims trailing settings that are at their defaults, working down from position 27
            // and stopping at the first non-default one. The count never goes below 21 and is
            // never raised. Example: with a count of 28, no after-read program,
            // alwaysCreateNewDomainRecords and makeDefaultLanguageInvariant false, and
            // processInternalLinks true, the count steps to 27, 26 and 25 and stops, so positions
            // 0 to 24 are written.
            if (string.IsNullOrEmpty(afterReadImportRecordAdapl))
            {
                this.elementCount = Math.Min( this.elementCount, 27 );
                if(! alwaysCreateNewDomainRecords )
                {
                    this.elementCount = Math.Min( this.elementCount, 26 );
                    if(! makeDefaultLanguageInvariant)
                    {
                        this.elementCount = Math.Min( this.elementCount, 25 );
                        if(! processInternalLinks)
                        {
                            this.elementCount = Math.Min( this.elementCount, 24 );
                            if(defaultLanguage == 0)
                            {
                                this.elementCount = Math.Min( this.elementCount, 23 );
                                if (updateLanguage == 0)
                                {
                                    this.elementCount = Math.Min( this.elementCount, 22 );
                                    if(string.IsNullOrEmpty(recordOwner))
                                    {
                                        this.elementCount = Math.Min( this.elementCount, 21 );
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The trimmed value is kept in elementCount, so it also applies to later writes until
            // a setter raises it again.
            binaryWriter.Write((Int16) elementCount);
			if (elementCount > 0)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, pelnemexObjectName);
			if (elementCount > 1)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, jobDescription);
			if (elementCount > 2)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, inputFile);
			if (elementCount > 3)
			{
                // Joins the destination parts: directory "data", database "coll" and dataset "obj"
                // give "data+coll>obj". An empty or "." directory is left out, giving "coll>obj",
                // and an empty dataset drops the ">" part.
                string destination = destinationDatabase ;
                if(destinationDirectory != string.Empty && destinationDirectory != ".")
                    destination = destinationDirectory + "+" + destinationDatabase ;
                if (destinationDataset != string.Empty)
                    destination = destination + ">" + destinationDataset ;
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, destination) ;
			}
			if (elementCount > 4)
				binaryWriter.Write ((Int16) inputFileType);  // 4
			if (elementCount > 5)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, updateTag);  // 5
			if (elementCount > 6)
				binaryWriter.Write ((Int16) (addNewRecords ? 1 : 0));  // 6
			if (elementCount > 7)
				binaryWriter.Write ((Int16) deleteOldTags);  // 7
			if (elementCount > 8)
				binaryWriter.Write ((Int16) (processLinks ? 1 : 0));  // 8
			if (elementCount > 9)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, inputCharacterSet);  // 9
			// Position 10 is skipped here too, matching Reader.
			if (elementCount > 11)
				binaryWriter.Write ((Int16) milestone);  // 11
			if (elementCount > 12)
				binaryWriter.Write ((Int16) (ignorePriref ? 1 : 0));  // 12
			if (elementCount > 13)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, adapl);  // 13
			if (elementCount > 14)
				binaryWriter.Write ((Int16) (clearDatabase ? 1 : 0));  // 14
			// Cast to Int16 because Reader reads this slot as a 16-bit value.
			if (elementCount > 15)
				binaryWriter.Write ((Int16) inputBufferSize);  // 15
			if (elementCount > 16)
				binaryWriter.Write ((Int16) wordWrapLength);  // 16
			if (elementCount > 17)
				binaryWriter.Write ((Int16) (forcingAlwaysAllowed ? 1 :0));  // 17
			// The flag is inverted: true is written as 0.
			if (elementCount > 18)
				binaryWriter.Write ((Int16) (importDatabaseFile ? 0 : 1));  // 18
			if (elementCount > 19)
				binaryWriter.Write ((Int16) (reIndexAutomatically ? 1 : 0));  // 19
			if (elementCount > 20)
				binaryWriter.Write ((Int16) (reindexPrimary ? 1 : 0));  // 20
			if (elementCount > 21)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, recordOwner);  // 21
            // updateLanguage and defaultLanguage are ints, so these writes are 32-bit.
            if (elementCount > 22)
                binaryWriter.Write( updateLanguage);
            if (elementCount > 23)
                binaryWriter.Write( defaultLanguage);
            if (elementCount > 24)
                binaryWriter.Write((Int16)(processInternalLinks ? 1 : 0));
            if (elementCount > 25)
                binaryWriter.Write( (Int16)(makeDefaultLanguageInvariant ? 1 : 0 ) );
            if (elementCount > 26)
				binaryWriter.Write( (Int16)(alwaysCreateNewDomainRecords ? 1 : 0 ) );
            if (elementCount > 27)
                PelnemexFileIO.StringWriter( binaryWriter, characterSet, afterReadImportRecordAdapl ) ;

            // The pairs follow the job record. Each pair's Writer emits its own ImportTagPair type
            // code and count, which Reader's loop dispatches on.
            foreach (var pair in this.mappingList)
            {
                pair.Writer(binaryWriter, characterSet);
            }
        }

		/// <summary>
		/// Raises the job's change notification for a pair change; unlike
		/// ImportJobInfo_ObjectChanged, it takes an EventArgs argument.
		/// </summary>
		public void ImportPairInfoObjectChanged (object sender, EventArgs e)
		{
            OnObjectChanged (this);
		}

		public void SetEventHandlers()
		{
			foreach (var importPair in MappingList)
			{
				// Assigns rather than adds the handler, so each pair ends up with exactly the
				// forwarding handler to this job however often this runs. This covers pairs that
				// did not come through Reader or ExpandList, such as the constructor's wildcard
				// pair.
				importPair.ObjectChanged = new ObjectChangedDelegate(ImportJobInfo_ObjectChanged);
			}
		}

        private void ExpandList(int index)
        {
            // Grows the list with empty, wired pairs until the index is valid. With 1 pair and
            // index 3, three pairs are appended and the job is flagged as changed once per pair. A
            // negative index adds nothing, and the caller's indexer then throws.
            while (index >= mappingList.Count)
            {
                var importPairInfo = new ImportPairInfo ();
                importPairInfo.ObjectChanged += new ObjectChangedDelegate (ImportJobInfo_ObjectChanged);
                mappingList.Add (importPairInfo);
		        OnObjectChanged (this);
            }
        }

        /// <summary>
        /// Sets a source tag for the import pair
        /// </summary>
        public void SetSourceTag (int pair, string tag)
        {
            // Expanding first lets callers address any non-negative slot. The pair's own setter
            // raises the change only when the tag differs.
            ExpandList (pair);
            mappingList[pair].Source = tag;
        }

        /// <summary>
        /// Removes an import pair
        /// </summary>
        public void RemoveImportPair (int pair)
        {
            // There is no expansion here: an index outside the list makes RemoveAt throw before
            // any change is flagged.
            this.mappingList.RemoveAt (pair);
            OnObjectChanged (this);
        }

        /// <summary>
        /// Sets a destination tag for an import pair
        /// </summary>
        public void SetDestinationTag (int pair, string tag)
        {
            ExpandList (pair);
            mappingList[pair].Destination = tag;
        }

        /// <summary>
        /// Sets a comment for an import pair
        /// </summary>
        public void SetComment (int pair, string comment)
        {
            ExpandList (pair);
            mappingList[pair].Comment = comment;
        }

		public object Clone()
        {
            // MemberwiseClone copies the settings, and the mapping list is then replaced by one
            // holding cloned pairs. Editing the clone's pairs therefore leaves the original's
            // pairs untouched, while ioAdapter and other references are shared.
            var clone = (ImportJobInfo)this.MemberwiseClone ();
            clone.MappingList = new ImportPairInfoList();
            foreach (var ip in mappingList)
			{
                clone.MappingList.Add ((ImportPairInfo)ip.Clone());
			}
            return clone ;
        }

		#endregion

        public override void Reload ()
		{}
        
        public override void Validate ()
        {}
    }
}
