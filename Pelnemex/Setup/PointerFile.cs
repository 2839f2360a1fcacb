namespace Pelnemex.Setup
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Text;
	using System.Xml.Linq;
	using Pelnemex.AddOn;
	using Pelnemex.Dialog;
	using Pelnemex.Constants;
	using Pelnemex.Database.IO;
	using Pelnemex.Interfaces;
	using Pelnemex.Setup.Constants;
	using Pelnemex.Setup.Database;
	using Pelnemex.Setup.Exceptions;
	using Exceptions;

	/// <summary>
	/// Ptr (pointer-file) file class.
	/// </summary>
	[DataContractAttribute (Name = "pointerFile")]
    [SuppressMessage ("Microsoft.StyleCop.CSharp.SpacingRules", "SA1030:UseGenericsWhereAppropriate", Justification = "Reviewed. Suppression is OK here.")]
	[SuppressMessage ("Microsoft.StyleCop.CSharp.SpacingRules", "SA1030:DoNotUseCref", Justification = "Reviewed. Suppression is OK here.")]
	public class PointerFile : PelnemexFileIO, IPointerFile
	{
		/// <summary>
		/// Internal store for IOAdapter if available.
		/// </summary>
		private readonly IIOAdapter ioAdapter;

		private int elementCount;
		private int headerElementCount;
		private int number;
		private string physicalPath = string.Empty;
		private string title = string.Empty;
		private string selectionStatement = string.Empty;
		private DateTime dateModified = DateTime.Now;
		private DateTime dateCreated = DateTime.Now;
		private string facsName = "pelnemex_lite";
		private string sortStatement = string.Empty;
		private string printStatement = string.Empty;
		private string frequency = string.Empty;
		private DateTime lastRun = new DateTime (1970, 1, 1, 1, 0, 0);
		private DateTime expires = new DateTime (1970, 1, 1);
		private string databasePath = string.Empty;
		private LanguageType language;
		private string printerDestination = string.Empty;
		private SdiPruningType pruneMode;
		private string subject = string.Empty;
		private SdiDeliveryMethodType deliveryMethod;
		private string comment = string.Empty;
		private int suspended;
		private string outputFormat = string.Empty;
		private int spareInt1;
		private int spareInt2;
		private string spareString1 = string.Empty;
		private string randomizeCriterion = string.Empty;
		private string caption = string.Empty;
		private int mailFormat;
		private IList <string> emailList = new List <string>();
		private readonly IPelnemexDatabaseInfo databaseInfo;

		/// <summary>
		/// Prevents a default instance of the <see cref="PointerFile"/> class from being created.
		/// </summary>
		private PointerFile()
		{
		}

		/// <summary>
		/// Construct an emptry PointerFile object [must not call with utf-8] unused?
		/// </summary>
		/// <param name="owner">Name of owner.</param>
		/// <param name="ioAdapter">An adapter that can be used with IIS instead of the file system. Normally null.</param>
		public PointerFile (string owner, IIOAdapter ioAdapter = null)
		{
			this.ioAdapter = ioAdapter ?? new Storage();
			Owner = owner;
			HitList = new List <IPointerFileHit>();
			AccessList = new AccessInfoList();
			magic = MagicNumber.PointerFileAnsi;
			pelnemexFileIoEncoding = Encoding.GetEncoding (PelnemexFileIO.GetCodePageName (AnsiCodePage));
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="PointerFile"/> class based on a <see cref="IPelnemexDatabaseInfo"/> object.
		/// </summary>
		/// <param name="databaseInfo">The database info.</param>
		/// <param name="owner">Name of owner.</param>
		/// <param name="ioAdapter">An adapter that can be used with IIS instead of the file system. Normally null.</param>
		/// <exception cref="ArgumentNullException">When <paramref name="databaseInfo"/> is null.</exception>
		[SuppressMessage ("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Covered by test case.")]
		public PointerFile (IPelnemexDatabaseInfo databaseInfo, string owner, IIOAdapter ioAdapter = null)
			: this (owner, ioAdapter)
		{
			if (databaseInfo == null) {
				throw new ArgumentNullException();
			}

			this.databaseInfo = databaseInfo;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="PointerFile"/> class based on a <see cref="DatabaseInfo"/> object and a pointer number.
		/// </summary>
		/// <param name="databaseInfo">The database info.</param>
		/// <param name="number">The pointer number.</param>
		/// <param name="owner">Name of owner.</param>
		/// <param name="ioAdapter">An adapter that can be used with IIS instead of the file system. Normally null.</param>
		[SuppressMessage ("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Covered by test case.")]
		public PointerFile (DatabaseInfo databaseInfo, int number, string owner, IIOAdapter ioAdapter = null)
		{
			Owner = owner;
			this.ioAdapter = ioAdapter ?? new Storage();
			if (databaseInfo == null) {
				throw new ArgumentNullException();
			}

			AccessList = new AccessInfoList();
			this.databaseInfo = databaseInfo;

			// A Serverside Pointerfile object exists with no physical file.
			// (Just to check existence).
			if (number > 0) {
				physicalPath = PointerFileName (databaseInfo, number, this.ioAdapter);
				Reader();
			}
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="PointerFile"/> class based on an existing pointerfile.
		/// </summary>
		/// <param name="fileName">Physical file name.</param>
		/// <param name="owner">Name of owner.</param>
		/// <param name="ioAdapter">An adapter that can be used with IIS instead of the file system. Normally null.</param>
		public PointerFile (string fileName, string owner, IIOAdapter ioAdapter = null)
		{
			Owner = owner;
			this.ioAdapter = ioAdapter ?? new Storage();
			AccessList = new AccessInfoList();
			physicalPath = fileName;
			Reader();
		}

		/// <summary>
		/// String representation.
		/// </summary>
		/// <returns>Pointer title.</returns>
		public override string ToString()
		{
			return string.Format (CultureInfo.CurrentCulture, "{0}: '{1}' ({2} hits)", number, title, HitCount);
		}

		/// <summary>
		/// Gets or sets the physical path.
		/// </summary>
		/// <value>
		/// The physical path.
		/// </value>
		public string PhysicalPath
		{
			get
			{
				return physicalPath;
			}

			set
			{
				physicalPath = value;
			}
		}

		#region IPointerFile Members

		/// <summary>
		/// Gets or sets the name of the owner.
		/// </summary>
		/// <value>The name of the owner.</value>
		[DataMember (Name = "owner")]
		public string Owner { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		[DataMember (Name = "title")]
		public string Title
		{
			get
			{
				return title;
			}

			set
			{
				title = value;
			}
		}

		/// <summary>
		/// Gets or sets the selection statement.
		/// </summary>
		/// <value>The selection statement.</value>
		[DataMember (Name = "selectionstatement")]
		public string SelectionStatement
		{
			get
			{
				return selectionStatement;
			}

			set
			{
				selectionStatement = value;
			}
		}

		/// <summary>
		/// Gets or sets the date modified.
		/// </summary>
		/// <value>
		/// The date modified.
		/// </value>
		[DataMember (Name = "datemodified")]
		public DateTime DateModified
		{
			get
			{
				return dateModified;
			}

			set
			{
				dateModified = value;
			}
		}

		/// <summary>
		/// Gets or sets the date created.
		/// </summary>
		/// <value>
		/// The date created.
		/// </value>
		[DataMember (Name = "datecreated")]
		public DateTime DateCreated
		{
			get
			{
				return dateCreated;
			}

			set
			{
				dateCreated = value;
				elementCount = Math.Max (this.elementCount, 38);
			}
		}

		/// <summary>
		/// Gets or sets the pointer file number.
		/// </summary>
		/// <value>
		/// The number.
		/// </value>
		[DataMember (Name = "number")]
		public int Number
		{
			get
			{
				return number;
			}

			set
			{
				number = value;
			}
		}

		/// <summary>
		/// Gets or sets the Export Profile fac-file name.
		/// </summary>
		/// <value>
		/// The name of the facs.
		/// </value>
		[DataMember (Name = "facsname")]
		public string FacsName
		{
			get
			{
				return facsName;
			}

			set
			{
				facsName = value;
			}
		}

		/// <summary>
		/// Gets or sets the sort statement.
		/// </summary>
		/// <value>The sort statement.</value>
		[DataMember (Name = "sortstatement")]
		public string SortStatement
		{
			get
			{
				return sortStatement;
			}

			set
			{
				sortStatement = value;
			}
		}

		/// <summary>
		/// Gets or sets the print statement.
		/// </summary>
		/// <value>The print statement.</value>
		[DataMember (Name = "printstatement")]
		public string PrintStatement
		{
			get
			{
				return printStatement;
			}

			set
			{
				printStatement = value;
			}
		}

		/// <summary>
		/// Gets or sets the hit count.
		/// </summary>
		/// <value>The hit count.</value>
		[DataMember (Name = "hitcount")]
		public int HitCount { get; set; }

		/// <summary>
		/// Gets or sets the frequency.
		/// </summary>
		/// <value>The frequency.</value>
		[DataMember (Name = "frequency")]
		public string Frequency
		{
			get
			{
				return frequency;
			}

			set
			{
				frequency = value;
			}
		}

		/// <summary>
		/// Gets or sets the last run.
		/// </summary>
		/// <value>
		/// The last run.
		/// </value>
		[DataMember (Name = "lastrun")]
		public DateTime LastRun
		{
			get
			{
				return lastRun;
			}

			set
			{
				lastRun = value;
			}
		}

		/// <summary>
		/// Gets or sets the expires.
		/// </summary>
		/// <value>
		/// The expires.
		/// </value>
		[DataMember (Name = "expires")]
		public DateTime Expires
		{
			get
			{
				return expires;
			}

			set
			{
				expires = value;
			}
		}

		/// <summary>
		/// Gets or sets the database path.
		/// </summary>
		/// <value>
		/// The database path.
		/// </value>
		[DataMember (Name = "databasepath")]
		public string DatabasePath
		{
			get
			{
				return databasePath;
			}

			set
			{
				databasePath = value;
			}
		}

		/// <summary>
		/// Gets or sets the language.
		/// </summary>
		/// <value>
		/// The language.
		/// </value>
		[DataMember (Name = "language")]
		public LanguageType Language
		{
			get
			{
				return language;
			}

			set
			{
				language = value;
			}
		}

		/// <summary>
		/// Gets or sets the printer destination.
		/// </summary>
		/// <value>
		/// The printer destination.
		/// </value>
		[DataMember (Name = "printerdestination")]
		public string PrinterDestination
		{
			get
			{
				return printerDestination;
			}

			set
			{
				printerDestination = value;
			}
		}

		/// <summary>
		/// Gets or sets the prune mode.
		/// </summary>
		/// <value>
		/// The prune mode.
		/// </value>
		[DataMember (Name = "prunemode")]
		public SdiPruningType PruneMode
		{
			get
			{
				return pruneMode;
			}

			set
			{
				pruneMode = value;
			}
		}

		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		/// <value>The subject.</value>
		[DataMember (Name = "subject")]
		public string Subject
		{
			get
			{
				return subject;
			}

			set
			{
				subject = value;
			}
		}

		/// <summary>
		/// Gets or sets the delivery method.
		/// </summary>
		/// <value>
		/// The delivery method.
		/// </value>
		[DataMember (Name = "deliverymethod")]
		public SdiDeliveryMethodType DeliveryMethod
		{
			get
			{
				return deliveryMethod;
			}

			set
			{
				deliveryMethod = value;
			}
		}

		/// <summary>
		/// Gets or sets the comment.
		/// </summary>
		/// <value>The comment.</value>
		[DataMember (Name = "comment")]
		public string Comment
		{
			get
			{
				return comment;
			}

			set
			{
				comment = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this
		/// <see cref="Pelnemex.Interfaces.IPointerFile"/> is suspended.
		/// </summary>
		/// <value><c>true</c> if suspended; otherwise, <c>false</c>.</value>
		[DataMember (Name = "suspended")]
		public int Suspended
		{
			get
			{
				return suspended;
			}

			set
			{
				suspended = value;
			}
		}

		/// <summary>
		/// Gets or sets the output format.
		/// </summary>
		/// <value>
		/// The output format.
		/// </value>
		[DataMember (Name = "outputformat")]
		public string OutputFormat
		{
			get
			{
				return outputFormat;
			}

			set
			{
				outputFormat = value;
			}
		}

		/// <summary>
		/// Gets or sets the limit.
		/// </summary>
		/// <value>
		/// The limit.
		/// </value>
		[DataMember (Name = "limit")]
		public int Limit { get; set; }

		/// <summary>
		/// Gets or sets the criterion for the randomization (if any).
		/// </summary>
		/// <value>
		/// The randomize criterion.
		/// </value>
		public string RandomizeCriterion
		{
			get
			{
				return randomizeCriterion;
			}

			set
			{
				if (randomizeCriterion != value) {
					randomizeCriterion = value;
					elementCount = Math.Max (this.elementCount, 34);
				}
			}
		}

		/// <summary>
		/// Gets or sets the caption describing the pointerfile (But not used by Emu).
		/// </summary>
		/// <value>
		/// The caption.
		/// </value>
		[DataMember (Name = "caption")]
		public string Caption
		{
			get
			{
				return caption;
			}

			set
			{
				if (caption != value) {
					caption = value;
					elementCount = Math.Max (this.elementCount, 35);
				}
			}
		}

		/// <summary>
		/// Gets or sets the mail format.
		/// </summary>
		/// <value>
		/// The mail format.
		/// </value>
		/// <remarks>Not settable from Emu yet. Need to add a new MessageType.
		/// 0 is the normal (non html) value.</remarks>
		[IgnoreDataMember]
		public int MailFormat
		{
			get
			{
				return mailFormat;
			}

			set
			{
				if (mailFormat != value) {
					mailFormat = value;
					elementCount = Math.Max (this.elementCount, 37);
				}
			}
		}

		/// <summary>
		/// Gets the e-mail list.
		/// </summary>
		/// <value>
		/// The e-mail list.
		/// </value>
		[DataMember (Name = "email")]
		public IList <string> EmailList { get { return emailList; } }

		#endregion

		/// <summary>
		/// Read the first part of the PointerFile (header)
		/// </summary>
		/// <remarks>Not complete.</remarks>
		private void ReadHeader()
		{
			Owner = StringRead();
			title = StringRead();
			selectionStatement = StringRead();
			dateModified = ReadDateTime();
			number = binaryReader.ReadInt32();
			facsName = StringRead();
			sortStatement = StringRead();
			HitCount = binaryReader.ReadUInt16();

			if (headerElementCount > 13) {
				printStatement = StringRead();
			}

			if (headerElementCount > 14) {
				// Why 32-bit when reading [and 16-bit when writing]? Don't know.
				HitCount = binaryReader.ReadInt32();
			}

			if (headerElementCount > 15) {
				// 9.0.1
				frequency = StringRead();
				lastRun = ReadDateTime();
				expires = ReadDateTime();
				databasePath = StringRead();

				// language is an enum-type, similar to packed decimal, that is stored as a 1-byte integer in a 4-byte field.
				language = (LanguageType)binaryReader.ReadInt32();

				printerDestination = StringRead();
				pruneMode = (SdiPruningType)binaryReader.ReadInt32();
				subject = StringRead();
				deliveryMethod = (SdiDeliveryMethodType)binaryReader.ReadInt32();
				comment = StringRead();
				suspended = binaryReader.ReadInt32();
				outputFormat = StringRead();
				Limit = binaryReader.ReadInt32();
				spareInt1 = binaryReader.ReadInt32();
				spareInt2 = binaryReader.ReadInt32();
			}

			// 9.0.1 is the same as 9.0 (And 8.5 the same as 8.0)
			//// It looks like 9.0-elements where removed,
			//// and 9.0.1-elements were added in 9.0.1 without updating element counts.
			//// The only element that is added in 9.0.0 is at element 32.

			if (headerElementCount > 32) {
				// 9.0
				spareString1 = StringRead();
			}

			if (headerElementCount > 33) {
				randomizeCriterion = StringRead();
			}

			if (headerElementCount > 35) {
				// 10.1
				caption = StringRead();
			}

			if (headerElementCount > 37) {
				mailFormat = binaryReader.ReadInt32();
			}

			if (headerElementCount >38) {
				dateCreated = ReadDateTime();
			}
		}

		/// <summary>
		/// Write the first part of the PointerFile (header).
		/// </summary>
		/// <remarks>Not complete.</remarks>
		private void WriteHeader()
		{
			binaryWriter.Write ((short)PointerFileObjectType.Header);
			binaryWriter.Write ((short)39); // all the header's elements, up to dateCreated, are written
			StringWrite (Owner);
			StringWrite (title);
			StringWrite (selectionStatement);
			WriteDateTime (dateModified);
			binaryWriter.Write (number);
			StringWrite (facsName);
			StringWrite (sortStatement);
			binaryWriter.Write ((short)0);
			StringWrite (printStatement);
			binaryWriter.Write (HitCount);
			StringWrite (frequency);
			WriteDateTime (lastRun);
			WriteDateTime (expires);
			StringWrite (databasePath);
			binaryWriter.Write ((int)language);
			StringWrite (printerDestination);
			binaryWriter.Write ((int)pruneMode);
			StringWrite (subject);
			binaryWriter.Write ((int)deliveryMethod);
			StringWrite (comment);
			binaryWriter.Write (suspended);
			StringWrite (outputFormat);
			binaryWriter.Write (Limit);
			binaryWriter.Write (spareInt1);
			binaryWriter.Write (spareInt2);
			StringWrite (spareString1);
			StringWrite (randomizeCriterion);
			StringWrite (caption);
			binaryWriter.Write (mailFormat);
			WriteDateTime (dateCreated);

			foreach (string item in emailList) {
				binaryWriter.Write ((short)PointerFileObjectType.Email);
				binaryWriter.Write ((short)1);
				StringWrite (item);
			}
		}

		#region IPointerFile Members

		/// <summary>
		/// Gets or sets the hit list.
		/// </summary>
		/// <value>The hit list.</value>
    [DataMember (Name = "hitlist")]
		public IList <IPointerFileHit> HitList { get; set; } = new List <IPointerFileHit>();

		/// <summary>
		/// Gets or sets the access list of users that are allowed to open this pointerfile.
		/// </summary>
		/// <value>The access list.</value>
		public IAccessInfoList AccessList { get; set; }

		/// <summary>
		/// Delete pointer-file.
		/// </summary>
		public void Delete()
		{
			if (physicalPath != null && physicalPath.Length > 0) {
				ioAdapter.DeleteFile (physicalPath);
				physicalPath = string.Empty;
				number = 0;
			}
		}

		/// <summary>
		/// Read pointer-file.
		/// </summary>
		public void Reader()
		{
			ReadPointerFile (true);
		}

		/// <summary>
		/// Read pointer-file (Worker method).
		/// </summary>
		/// <param name="readHits">if set to <c>true</c> also read the hits (Set to <c>false</c> to conserve memory for pointer file listing).</param>
		/// <exception cref="Exceptions.InvalidMagicException">Throws exception when pointer-file magic (First 2-bytes of file) are invalid.</exception>
		/// <exception cref="IllegalObjectException">Illegal item in file.</exception>
		private void ReadPointerFile (bool readHits)
		{
			using (Stream stream = ioAdapter.OpenFile (PhysicalPath, IOFileMode.Open, IOFileAccess.Read)) {
				using (binaryReader = new BinaryReader (stream)) {
          magic = (MagicNumber)binaryReader.ReadInt16();
          CharacterSet charSet;
          switch (magic) {
            case MagicNumber.PointerFileAnsi:
              pelnemexFileIoEncoding = Encoding.GetEncoding (PelnemexFileIO.GetCodePageName (AnsiCodePage));
              charSet = CharacterSet.Ansi;
              break;
            case MagicNumber.PointerFileUtf8:
              pelnemexFileIoEncoding = Encoding.GetEncoding (PelnemexFileIO.GetCodePageName (Utf8CodePage));
              charSet = CharacterSet.Utf8;
              break;
            case MagicNumber.PointerFileDos:
              pelnemexFileIoEncoding = Encoding.GetEncoding (PelnemexFileIO.GetCodePageName (DosCodePage));
              charSet = CharacterSet.Oem;
              break;
            default:
              throw new InvalidMagicException (magic, PhysicalPath);
          }

          long pos = 0L;
          int lastLen = 0;
          PointerFileObjectType type = PointerFileObjectType.VoidObject;
          PointerFileObjectType lastType = PointerFileObjectType.VoidObject;

          while (true) {
            try {
              lastType = type;
              type = (PointerFileObjectType)binaryReader.ReadInt16();
            } catch (EndOfStreamException) {
              return; // EOF
            }

            lastLen = elementCount;
            elementCount = binaryReader.ReadInt16();
            switch (type) {
              case PointerFileObjectType.Header:
                pos = binaryReader.BaseStream.Position;
                headerElementCount = elementCount;
                ReadHeader();
                if (!readHits) {
                  return;
                }

                break;
              case PointerFileObjectType.Hit:
                string metadata = null;
                int priref = binaryReader.ReadInt32();
                if (elementCount > 1) {
                  metadata = StringReader (binaryReader, pelnemexFileIoEncoding);
                }

                HitList.Add (new PointerFileHit(priref, metadata));
                break;
              case PointerFileObjectType.Email:
                pos = binaryReader.BaseStream.Position;
                emailList.Add (StringReader (binaryReader, pelnemexFileIoEncoding));
                break;
              case PointerFileObjectType.Role:
                var accessInfo = new AccessInfo();
                accessInfo.ElementCount = elementCount;
                accessInfo.Reader (binaryReader, charSet);
                AccessList.Add (accessInfo);
                break;
              default:
                throw new IllegalObjectException (
                  type,
                  pos,
                  physicalPath,
                  lastType,
                  lastLen);
            }
          }
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns a list of pointerFiles for the specified database.
		/// </summary>
		/// <param name="databaseInfo">The Pelnemex database.</param>
		/// <param name="ioAdapter">An adapter that can be used with IIS instead of the file system. Normally null.</param>
		/// <returns>List of <see cref="PointerFile"/>s</returns>
		[SuppressMessage ("Microsoft.StyleCop.CSharp.SpacingRules", "SA1010:OpeningSquareBracketsMustBeSpacedCorrectly", Justification = "Compiler syntax.")]
		public static IEnumerable <IFileInfoAdapter> PointerFileList (IPelnemexDatabaseInfo databaseInfo, IIOAdapter ioAdapter)
		{
			IDirectoryInfoAdapter directoryInfoAdapter = ioAdapter.CreateDirectoryInfo (PointerFileDir (databaseInfo, ioAdapter));
			if (directoryInfoAdapter.Exists) {
				return directoryInfoAdapter.GetFiles ("pf*.ptr");
			}

			return null;
		}

		/// <summary>
		/// Returns the directory containing all the pointer-files
		/// for the specified database.
		/// </summary>
		/// <param name="databaseInfo">Pelnemex database info object.</param>
		/// <param name="ioAdapter">An adapter that can be used with IIS instead of the file system. Normally null.</param>
		/// <returns>
		/// pointer-files directory
		/// </returns>
		public static string PointerFileDir (IPelnemexDatabaseInfo databaseInfo, IIOAdapter ioAdapter)
		{
			return ioAdapter.GetFileInfo (databaseInfo.PhysicalPath).ChangeExtension (null);
		}

		/// <summary>
		/// Pointer file name from pointerfile number.
		/// </summary>
		/// <param name="databaseInfo">Pelnemex database info object.</param>
		/// <param name="number">The pointerfile number.</param>
    /// <param name="ioAdapter">Optionally, an IIOAdapter object.</param>
    /// <returns>Full path from number.</returns>
		/// <remarks>E.g. BDB_db\dbname\system(bdb_code)\index\acnumber\pfxxxxx.ptr</remarks>
    [SuppressMessage("Microsoft.StyleCop.CSharp.SpacingRules", "SA1010:OpeningSquareBracketsMustBeSpacedCorrectly", Justification = "Compiler syntax.")]
		private static string PointerFileName (IPelnemexDatabaseInfo databaseInfo, int number, IIOAdapter ioAdapter)
		{
			return string.Format (CultureInfo.InvariantCulture.NumberFormat, @"{0}\pf{1:000000}.ptr", PointerFileDir (databaseInfo, ioAdapter), number);
		}

		/// <summary>
		/// Extract number from 'pf000123.ptr'.
		/// </summary>
		/// <param name="name">Name of pointer file.</param>
    /// <returns>The pointer file number as an integer.</returns>
		public static int PointerFileNumber (string name)
		{
			return Convert.ToInt32 (name.ToLower().Replace (".ptr", string.Empty).Substring (2));
		}

		/// <summary>
		/// Finds the first free pointer file ID int he pointer-file directory.
		/// </summary>
		/// <param name="databaseInfo">The Pelnemex database Info object.</param>
		/// <exception cref="DatabaseInfoException">When asking for a pointer-file on a non-system catalogue database (like Procat).</exception>
		/// <returns>A free pointer ID.</returns>
		private int GetFreePointer (IPelnemexDatabaseInfo databaseInfo)
		{
			int pointer = 0;
			foreach (IFileInfoAdapter fileInfo in PointerFileList (databaseInfo, ioAdapter)) {
				int pfnumber = PointerFileNumber (fileInfo.Name);
				if (pfnumber - pointer > 1) {
					break;
				}

				pointer = pfnumber;
			}

			return pointer + 1;
		}

		/// <summary>
		/// Write pointer-file.
		/// </summary>
		/// <exception cref="Exceptions.InvalidMagicException">Throws exception when pointer-file magic (First 2-bytes of file) are invalid.</exception>
		public void Writer()
		{
			if (databaseInfo != null) {
				CharacterSet charset;
				switch (magic) {
					case MagicNumber.PointerFileAnsi:
						charset = CharacterSet.Ansi;
						break;
					case MagicNumber.PointerFileDos:
						charset = CharacterSet.Oem;
						break;
					case MagicNumber.PointerFileUtf8:
						charset = CharacterSet.Utf8;
						break;
					default:
						throw new InvalidMagicException (magic, PhysicalPath);
				}

				if (number == 0) {
					number = GetFreePointer (databaseInfo);
				}

				physicalPath = PointerFileName (databaseInfo, number, ioAdapter);
				using (Stream stream = ioAdapter.OpenFile (PhysicalPath, IOFileMode.Create, IOFileAccess.Write)) {
					using (binaryWriter = new BinaryWriter (stream)) {
						binaryWriter.Write ((short)magic);

						WriteHeader();
						for (int i = 0; i < HitList.Count; i++) {
							XElement metaData = HitList[i].MetaData;
							binaryWriter.Write ((short)PointerFileObjectType.Hit);
							binaryWriter.Write ((short)(metaData != null ? 2 : 1));
							binaryWriter.Write (HitList[i].Priref);
							if (metaData != null) {
								StringWrite (metaData.ToString (SaveOptions.DisableFormatting));
							}
						}

						foreach (AccessInfo accInfo in AccessList) {
							accInfo.ObjectType = ObjectType.PointerfileRole;
							accInfo.Writer (binaryWriter, charset);
						}
					}
				}
			} else {
				throw new Exception ("Writer called with undefined databaseInfo");
			}
		}

		/// <summary>
		/// Standard extension for PointerFile class.
		/// </summary>
		/// <returns>"ptr"</returns>
		public string Extension()
		{
			return ".ptr";
		}

		/// <summary>
		/// Provides a shallow copy.
		/// </summary>
		/// <returns>Copy</returns>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Loads the hits and set hit count.
		/// </summary>
		/// <param name="hits">List of priref integers.</param>
		public void LoadHits (List<int> hits)
		{
			HitList.Clear();
			HitCount = hits.Count;
			foreach (int hit in hits) {
				HitList.Add (new PointerFileHit(hit, ""));
			}
		}

		/// <summary>
		/// Gets or sets this instance as XML.
		/// </summary>
		/// <value>This instance as XML.</value>
		public XDocument Xml
		{
			get
			{
				return new XDocument(
					new XElement ("pointerfile",
						new XElement ("number", number),
						new XElement ("title", title),
						new XElement ("hitcount", HitCount),
						new XElement ("owner", Owner),
						new XElement ("datecreated", dateCreated.ToString ("s", CultureInfo.InvariantCulture)),
						new XElement ("datemodified", dateModified.ToString ("s", CultureInfo.InvariantCulture)),
						new XElement ("facsname", facsName),
						new XElement ("selectionstatement", selectionStatement),
						new XElement ("sortstatement", sortStatement),
						new XElement ("printstatement", printStatement),
						new XElement ("frequency", frequency),
						new XElement ("databasepath", databasePath),
						new XElement ("printerdestination", printerDestination),
						new XElement ("subject", subject),
						new XElement ("comment", comment),
						new XElement ("outputformat", outputFormat),
						new XElement ("lastrun", lastRun.ToString ("s", CultureInfo.InvariantCulture)),
						new XElement ("expires", expires.ToString ("s", CultureInfo.InvariantCulture)),
						new XElement ("language", language),
						new XElement ("prunemode", pruneMode),
						new XElement ("deliverymethod", deliveryMethod),
						new XElement ("suspended", suspended),
						new XElement ("limit", Limit),
						new XElement ("caption", caption),
						new XElement ("email",
							from address in emailList
							select new XElement ("address", address)),
						new XElement ("hitlist",
							from hit in HitList
							select new XElement ("hits", hit.Priref))));
			}

			set
			{
				XDocument sXml = value;
				XElement root = sXml.Root;
				number = (int)root.Element ("number");
				title = (string)root.Element ("title");
				HitCount = (int)root.Element ("hitcount");
				Owner = (string)root.Element ("owner");
				dateCreated = (DateTime)root.Element ("datecreated");
				dateModified = (DateTime)root.Element ("datemodified");
				facsName = (string)root.Element ("facsname");
				selectionStatement = (string)root.Element ("selectionstatement");
				sortStatement = (string)root.Element ("sortstatement");
				printStatement = (string)root.Element ("printstatement");
				frequency = (string)root.Element ("frequency");
				databasePath = (string)root.Element ("databasepath");
				printerDestination = (string)root.Element ("printerdestination");
				subject = (string)root.Element ("subject");
				comment = (string)root.Element ("comment");
				outputFormat = (string)root.Element ("outputformat");
				lastRun = (DateTime)root.Element ("lastrun");
				expires = (DateTime)root.Element ("expires");
				language = (LanguageType)Enum.Parse (typeof (LanguageType), (string)root.Element ("language"));
				pruneMode = (SdiPruningType)Enum.Parse (typeof (SdiPruningType), (string)root.Element ("prunemode"));
				deliveryMethod = (SdiDeliveryMethodType)Enum.Parse (typeof (SdiDeliveryMethodType), (string)root.Element ("deliverymethod"));
				suspended = (int)root.Element ("suspended");
				Limit = (int)root.Element ("limit");
				caption = (string)root.Element ("caption");

				IEnumerable<string> emails = from address in sXml.Root.Elements ("email").Elements ("address") select address.Value;
				emailList = emails.ToList();
				IEnumerable <IPointerFileHit> hits = from hit in sXml.Root.Elements ("hitlist").Elements ("hits") select new PointerFileHit(int.Parse (hit.Value), string.Empty);
				HitList = hits.ToList();
			}
		}

		/// <summary>
		/// Add header information to a parent element.
		/// </summary>
		/// <param name="parent">The parent element.</param>
		private void AddHeader (XElement parent)
		{
			parent.Add (new XElement ("number", number),
						new XElement ("title", title),
						new XElement ("comment", comment),
						new XElement ("selection", selectionStatement),
						new XElement ("owner", Owner),
						new XElement ("hitcount", HitCount),
						new XElement ("created", IsoDate.ToString (dateCreated)),
						new XElement ("modified", IsoDate.ToString (dateModified)),
						new XElement ("frequency", frequency),
						new XElement ("subject", subject),
						new XElement ("expires", IsoDate.ToString (expires)),
						new XElement ("lastrun", IsoDate.ToString (lastRun)),
						new XElement ("prunemode", pruneMode),
						new XElement ("deliverymethod", deliveryMethod),
						new XElement ("mailformat", mailFormat),
						new XElement ("suspended", suspended),
						new XElement ("outputformat", outputFormat),
						new XElement ("language", language));
		}

		/// <summary>
		/// Converts the pointer file to an xml element.
		/// </summary>
		/// <returns>An unstructured element representing this pointerfile and all hits in it. Used for exports.</returns>
		public XElement ToUnstructuredXml()
		{
			var record = new XElement (PelnemexXmlElement.Record);
			AddHeader (record);
			foreach (IPointerFileHit hit in HitList) {
				record.Add (new XElement ("hit", hit.Priref));
			}

			return record;
		}

		/// <summary>
		/// Converts the pointer file to a very structured xml element.
		/// </summary>
		/// <returns>A structured element representing this pointerfile and all hits in it. Used for API.</returns>
		public XElement ToStructuredXml()
		{
			var record = new XElement (PelnemexXmlElement.Record);
			AddHeader (record);
			var list = new XElement ("hitlist");
			record.Add (list);
			foreach (IPointerFileHit hit in HitList) {
				list.Add (new XElement (PelnemexXmlElement.Record, new XAttribute (PelnemexXmlElement.Priref, hit.Priref)));
			}

			return record;
		}

		/// <summary>
		/// Indexer to dynamically determine the property.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <returns>The property value</returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
      Justification = "Covered by test case.")]
    public object this[string propertyName]
		{
			get
			{
				PropertyInfo propertyInfo = this.GetType().GetProperty (propertyName);
				return propertyInfo == null ? null : propertyInfo.GetValue (this, null);
			}
		}

		/// <summary>
		/// Gets a value indicating whether a profile can be selected for this pointerfile.
		/// </summary>
		/// <value>A value indicating whether this profile and pointer file can be used
		/// as an SDI profile. This is the case if the selection statement is defined
		/// and the statement is not commented out. (This is an inofficial syntax[I couldn't find a reference.]
		/// Personally I only use this syntax for commenting out a selection statement,
		/// so a selection statement commented out by `/*` will always be a user error.
		/// `/#` also exists, but should not be used.).</value>
		/// <remarks>__Inofficial syntax__<br />
		/// I couldn't find a reference, but I use it all the time,
		/// and it corresponds with the official and documented syntax for sort and print statements
		/// for scan and batch reports, respectively.
		/// </remarks>
		public bool ProfilePossible
		{
			get
			{
				return this.SelectionStatement != null && !SelectionStatement.StartsWith ("/*");
			}
		}
	}
}
