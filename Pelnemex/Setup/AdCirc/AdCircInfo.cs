/*
 * Loads, holds and saves the circulation setup kept in a binary .pbk parameter file. The file
 * holds general switches, the screen names, a path, field tags and an Adapl string for each data
 * file, library records (opening times, exceptions, closed periods, fine tables), loan categories,
 * default fine tables and users. Reader() checks the leading magic value to pick the character
 * set, then walks the typed records. Records that belong to a library attach to the most recently
 * read library, so record order matters. Writer() emits the same layout in the same order, and a
 * stored element count decides which later fields exist.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Exceptions;
using MagicNumber = Pelnemex.Setup.Constants.MagicNumber;

namespace Pelnemex.Setup.AdCirc
{
    /// <summary>
    /// The setup is a TopPelnemexObject backed by one file at PhysicalPath. Each change, whether
    /// from a setter, a tag, a screen or a child object, is funnelled into OnObjectChanged(this).
    /// </summary>
    public class AdCircInfo : TopPelnemexObject
    {
        /// <summary>
        /// The file extension for the circulation parameter file. AddExtension applies it to the
        /// name given to the loading constructor, and the Extension override returns it.
        /// </summary>
        const string Extension1 = ".pbk";

        /// <summary>
        /// Defaults to true. Reader overwrites the field directly from the parameter record, which
        /// bypasses the setter, so loading raises no change notification for it.
        /// </summary>
        bool processFines = true;
        /// <summary>
        /// Each simple setting uses the same pattern: the setter raises OnObjectChanged only when
        /// the new value differs from the stored one. Assigning the current value again leaves the
        /// object unmodified.
        /// </summary>
        public bool ProcessFines
        {
            get { return processFines; }
            set
            {
                if (value != processFines)
                {
                    processFines = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Unlike the other switches, this flag is persisted only when the record's element count
        /// exceeds 194. Writer also uses it to decide whether the full 195-element layout is
        /// written at all.
        /// </summary>
        bool paymentsPerLocation = false;
        public bool PaymentsPerLocation
        {
            get { return paymentsPerLocation; }
            set
            {
                if (value != paymentsPerLocation)
                {
                    paymentsPerLocation = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Read from and written to the parameter record as a 16-bit value. Only the value 1 loads
        /// as true.
        /// </summary>
        bool useCalendarForFines = true;
        public bool UseCalendarForFines
        {
            get { return useCalendarForFines; }
            set
            {
                if (value != useCalendarForFines)
                {
                    useCalendarForFines = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Kept in the parameter record immediately after UseCalendarForFines. Reader and Writer
        /// must keep that relative order.
        /// </summary>
        bool useCalendarForReturnDates = true;
        public bool UseCalendarForReturnDates
        {
            get { return useCalendarForReturnDates; }
            set
            {
                if (value != useCalendarForReturnDates)
                {
                    useCalendarForReturnDates = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Fourth of the four leading 16-bit switches in the parameter record, ahead of the
        /// rounding method.
        /// </summary>
        bool checkCopyStatusOnTransactions = true;
        public bool CheckCopyStatusOnTransactions
        {
            get { return checkCopyStatusOnTransactions; }
            set
            {
                if (value != checkCopyStatusOnTransactions)
                {
                    checkCopyStatusOnTransactions = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Stored much later than the other switches, after the last BorrowerCategory tag and
        /// before the Adapl strings. This reflects where the field sits in the record layout.
        /// </summary>
        bool printIssueSlips = true;
        public bool PrintIssueSlips
        {
            get { return printIssueSlips; }
            set
            {
                if (value != printIssueSlips)
                {
                    printIssueSlips = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Stored as a 16-bit value and cast straight to RoundingType on load. No range check is
        /// applied to the stored number.
        /// </summary>
        RoundingType roundingMethod = RoundingType.None;
        public RoundingType RoundingMethod
        {
            get { return roundingMethod; }
            set
            {
                if (value != roundingMethod)
                {
                    roundingMethod = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// The != test on strings compares contents, so assigning an equal string raises no change.
        /// InitFiles sets this to "messages.fil" through the setter, so construction raises a
        /// change for it.
        /// </summary>
        string messagesFile = string.Empty;
        public string MessagesFile
        {
            get { return messagesFile; }
            set
            {
                if (value != messagesFile)
                {
                    messagesFile = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Written as the second string of the parameter record, right after MessagesFile.
        /// </summary>
        string defaultLoanCategory = string.Empty;
        public string DefaultLoanCategory
        {
            get { return defaultLoanCategory; }
            set
            {
                if (value != defaultLoanCategory)
                {
                    defaultLoanCategory = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// The AdCircFileInfo setters below raise OnObjectChanged unconditionally, even when the
        /// same instance is assigned again. The initial instances get their default paths and tags
        /// from InitFiles.
        /// </summary>
        AdCircFileInfo catalogue = new AdCircFileInfo("Catalogue");
        public AdCircFileInfo Catalogue
        {
            get { return catalogue; }
            set
            {
                catalogue = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Writer reads this tag list by position: indexes 0 to 28 in one block, 29 after the title
        /// reservations, and 30 only for element counts above 191.
        /// </summary>
        AdCircFileInfo copies = new AdCircFileInfo("Copies");
        public AdCircFileInfo Copies
        {
            get { return copies; }
            set
            {
                copies = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Shares its default path and its first two tag codes with BorrowerSubscription. Writer
        /// reads positions 0 to 25 of its tag list.
        /// </summary>
        AdCircFileInfo borrowerStatus = new AdCircFileInfo("BorrowerStatus");
        public AdCircFileInfo BorrowerStatus
        {
            get { return borrowerStatus; }
            set
            {
                borrowerStatus = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Writer reads positions 0 to 19 of this tag list. Positions 16 to 19 sit in the later
        /// part of the record.
        /// </summary>
        AdCircFileInfo borrowerCategory = new AdCircFileInfo("BorrowerCategories");
        public AdCircFileInfo BorrowerCategory
        {
            get { return borrowerCategory; }
            set
            {
                borrowerCategory = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Positions 0 to 4 are always written. Position 5 depends on an element count above 191,
        /// and position 6 on a count above 193.
        /// </summary>
        AdCircFileInfo borrowerSubscription = new AdCircFileInfo("BorrowerSubscription");
        public AdCircFileInfo BorrowerSubscription
        {
            get { return borrowerSubscription; }
            set
            {
                borrowerSubscription = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Writer reads thirteen positions here: 0 to 11 in the main block, and 12 later in the
        /// record.
        /// </summary>
        AdCircFileInfo fines = new AdCircFileInfo("Fines");
        public AdCircFileInfo Fines
        {
            get { return fines; }
            set
            {
                fines = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Exactly twelve tags are persisted for this file, positions 0 to 11.
        /// </summary>
        AdCircFileInfo copyReservations = new AdCircFileInfo("CopyReservations");
        public AdCircFileInfo CopyReservations
        {
            get { return copyReservations; }
            set
            {
                copyReservations = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Holds twelve tags like CopyReservations, plus a thirteenth at position 12 that is
        /// written later in the record.
        /// </summary>
        AdCircFileInfo titleReservations = new AdCircFileInfo("TitleReservations");
        public AdCircFileInfo TitleReservations
        {
            get { return titleReservations; }
            set
            {
                titleReservations = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Positions 0 to 9 are persisted together after the OverdueCount tag. Position 10 follows
        /// later.
        /// </summary>
        AdCircFileInfo fees = new AdCircFileInfo("LoanFees");
        public AdCircFileInfo Fees
        {
            get { return fees; }
            set
            {
                fees = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// The only file set without an Adapl string in the record. Its path and seven tags appear
        /// only in records whose element count exceeds 182.
        /// </summary>
        AdCircFileInfo statistics = new AdCircFileInfo("LoanStatistics");
        public AdCircFileInfo Statistics
        {
            get { return statistics; }
            set
            {
                statistics = value;
                OnObjectChanged(this);
            }
        }

        /// <summary>
        /// Filled by appending AdloanLibrary records while reading. The Add helpers below address
        /// its last entry, and Writer sorts it before saving.
        /// </summary>
        readonly LibraryInfoList libraryList = new LibraryInfoList();
        public LibraryInfoList LibraryList
        {
            get { return libraryList; }
        }

        /// <summary>
        /// Each AdLoanLoanCategory record appends one name here. Writer emits one such record per
        /// entry after the libraries.
        /// </summary>
        readonly LoanCategoryList loanCategories = new LoanCategoryList();
        public LoanCategoryList LoanCategories
        {
            get { return loanCategories; }
        }

        /// <summary>
        /// Users read from AdloanUser records, or created by AddUser. They are written last, after
        /// the default fine tables.
        /// </summary>
        readonly AdCircUserInfoList userInfoList = new AdCircUserInfoList();
        public AdCircUserInfoList UserList
        {
            get { return userInfoList; }
        }

        /// <summary>
        /// Receives fine tables read after the first loan-category record, and tables added through
        /// AddFineTable. A FineInfo read in that phase goes to the last table in this list.
        /// </summary>
        readonly FineTableList defaultFineTableList = new FineTableList();
        public FineTableList DefaultFineTableList
        {
            get { return defaultFineTableList; }
        }

        /// <summary>
        /// Within this class, filled only from the parameter record: first 12 entries, then the
        /// loan-fees screen, then four more. Writer reads positions 0 to 16, so a setup that was
        /// never read from a file has no screens to write.
        /// </summary>
        readonly AdCircScreenList screenList = new AdCircScreenList();

        /// <summary>
        /// The base stores ioAdapter. The element count starts at the full 195-element layout, and
        /// InitFiles supplies the default paths and tags that a loaded file may later overwrite.
        /// </summary>
        public AdCircInfo(IIOAdapter ioAdapter) : base(ioAdapter)
        {
            elementCount = 195;
            InitFiles();
            RegisterListEvents();
        }

        /// <summary>
        /// Chains to the adapter-only constructor first, so the defaults from InitFiles exist
        /// before Reader overwrites the parts the file contains. Fields absent from an older file
        /// keep those defaults, such as Statistics.Path.
        /// </summary>
        public AdCircInfo(string parameterFile, IIOAdapter ioAdapter) : this(ioAdapter)
        {
            // The path is built from parameterFile plus the .pbk extension via AddExtension.
            // Reader opens whatever PhysicalPath names.
            PhysicalPath = AddExtension(parameterFile, Extension1);
            Reader();

            // Opening times, fine entries, exceptions and closed periods get their handlers while
            // reading. Libraries are connected only here, after the whole file has been read.
            foreach (var libraryInfo in libraryList)
            {
                libraryInfo.ObjectChanged = AdCircInfo_ObjectChanged;
            }

            // Users are reconnected to the same forwarding handler. Reader already did this for
            // users it read, so this assignment replaces it with the same target.
            foreach (var userInfo in userInfoList)
            {
                userInfo.ObjectChanged = AdCircInfo_ObjectChanged;
            }

            // InitFiles assigns MessagesFile through its change-raising setter, and loading adds
            // more change notifications. Clearing Modified here makes a freshly loaded setup start
            // unmodified. The adapter-only constructor does not do this.
            Modified = false;

        }

        /// <summary>
        /// Has an empty body, so construction subscribes to no list events.
        /// </summary>
        void RegisterListEvents()
        {
        }

        public override string Extension
        {
            get { return Extension1; }
        }

        /// <summary>
        /// Checks for the file first, so deleting a setup whose file is absent does nothing.
        /// </summary>
        public override void Delete()
        {
            if (ioAdapter.FileExists(PhysicalPath))
                ioAdapter.DeleteFile(PhysicalPath);
        }

        /// <summary>
        /// Opens the object's stream and wraps it in the shared binaryReader field. It reads the
        /// leading magic value, maps it to the file's character set, and then hands the reader to
        /// the record loop. Both the stream and the reader are disposed on return.
        /// </summary>
        public override void Reader()
        {
            using (Stream stream = OpenObject())
            {
                using (binaryReader = new BinaryReader(stream))
                {
                    // Sets the fixed object name used for this setup, whatever file name
                    // PhysicalPath actually has.
                    pelnemexObjectName = "adcirc.pbk";

                    ReadMagic();
                    // Only the three circulation magic values are accepted. The matching character
                    // set is kept in pelnemexFileIoCharacterSet, so Writer() later writes the file
                    // back in the same set.
                    switch (magic)
                    {
                        case (MagicNumber)AdloanMagicNumber.CirculationInfoAnsi:
                            pelnemexFileIoCharacterSet = CharacterSet.Ansi;
                            break;
                        case (MagicNumber)AdloanMagicNumber.CirculationInfoDos:
                            pelnemexFileIoCharacterSet = CharacterSet.Oem;
                            break;
                        case (MagicNumber)AdloanMagicNumber.CirculationInfoUtf8:
                            pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                            break;
                        default:
                            // An unrecognised magic value stops loading before any record is read,
                            // reporting the value found and the path.
                            throw new InvalidMagicException(magic, PhysicalPath);
                    }
                    Reader(binaryReader, pelnemexFileIoCharacterSet);
                }
            }
        }

        public AdCircScreenList ScreenList
        {
            get { return screenList; }
        }


        /// <summary>
        /// Builds the default path and tag code for every data file. Tags are added in exactly the
        /// positions that Reader produces and Writer indexes, so an object that was never loaded
        /// still matches the record layout. Each list is cleared first, so the defaults replace any
        /// existing entries rather than adding duplicates.
        /// </summary>
        private void InitFiles()
        {
            // Goes through the MessagesFile setter rather than the field, so it raises a change
            // notification.
            MessagesFile = "messages.fil";

            Catalogue.TagList.Clear();
            Catalogue.Path = "../data+document>fullcatalogue";
            Catalogue.TagList.Add(new TagInfo("CatalogueNumber", "%0", ObjectHasChanged));
            Catalogue.TagList.Add(new TagInfo("Title", "ti", ObjectHasChanged));
            Catalogue.TagList.Add(new TagInfo("CopyNumber", "ex", ObjectHasChanged));
            Catalogue.TagList.Add(new TagInfo("LoanCategory", "uc", ObjectHasChanged));
            Catalogue.TagList.Add(new TagInfo("Message", "bo", ObjectHasChanged));
            Catalogue.TagList.Add(new TagInfo("MessageStatus", "bs", ObjectHasChanged));

            Copies.TagList.Clear();
            Copies.Path = "../data+copies";
            Copies.TagList.Add(new TagInfo("CopyNumber", "e0", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("CatalogueNumber", "e1", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("BorrowerNumber", "e2", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("CopyTitle", "e3", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("LoanStatus", "e4", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("DateReturned", "e7", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("TimeReturned", "e8", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("DateDue", "e5", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("TimeDue", "e6", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("DateIssued", "e9", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("TimeIssued", "ea", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("LoanCategory", "eb", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("ReservedCount", "ec", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("PreviousBorrower", "ed", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("PrecedingBorrower", "ef", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("CurrentSite", "eg", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("DestinationSite", "eh", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("HomeSite", "ej", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("Message", "ek", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("MessageStatus", "em", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("ReservedForBorrower", "en", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("RenewalCount", "ep", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IssueCount", "eq", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IssueDate", "er", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IssueTime", "es", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IntersiteSendDate", "et", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IntersiteSendTime", "eu", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IntersiteReceiveDate", "ev", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("IntersiteReceiveTime", "ew", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("OverdueCount", "ez", ObjectHasChanged));
            Copies.TagList.Add(new TagInfo("ShelfMark", "ey", ObjectHasChanged));

            // BorrowerStatus and BorrowerSubscription point at the same path and use the same "s0"
            // and "s1" codes for borrower number and name.
            BorrowerStatus.TagList.Clear();
            BorrowerStatus.Path = "../data+borrower";
            BorrowerStatus.TagList.Add(new TagInfo("BorrowerNumber", "s0", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("BorrowerName", "s1", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("SubscriptionExpiryDate", "s2", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("BorrowerCategory", "s3", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("Message", "s4", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("MessageStatus", "s5", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("ReservationCount", "s6", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("LoanCategory", "sb", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TotalReservedCount", "s7", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TotalIssueCount", "s8", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TotalCopyReservedCount", "s9", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TotalTitleReservedCount", "sa", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TotalTitleAndLocationReservedCount", "sn", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("CopyReservationByCategoryCount", "sc", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TitleLocationReservationByCategoryCount", "sd", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("IssuedByCategoryCount", "se", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("IssuesCount", "ss", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("RenewalsCount", "st", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("InvoiceDate", "su", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("InvoiceBalance", "sv", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("LastAmountPaid", "sy", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("DatePaid", "sw", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("TimePaid", "sx", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("ClaimCount", "sz", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("DateClaimed", "sA", ObjectHasChanged));
            BorrowerStatus.TagList.Add(new TagInfo("LastTransactionDate", "sL", ObjectHasChanged));

            BorrowerCategory.TagList.Clear();
            // Twenty defaults, matching the sixteen main tags plus the four tags appended later in
            // the record: LoanFeeByCategory, SubscriptionFee, EnrolmentFee and SubscriptionPeriod.
            BorrowerCategory.Path = "../data+borrcat";
            BorrowerCategory.TagList.Add(new TagInfo("BorrowerCategory", "c0", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("LoanCategory", "c1", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("ReservationPeriod", "c2", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("FixedReturnDate", "c3", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("FixedReturnTime", "c4", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("LoanPeriod", "c5", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("TimeUnit", "c6", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("FineTable", "c7", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumReservations", "cb", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumIssue", "cc", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumCopyReservations", "cd", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumTitleReservations", "ce", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumTitleAndLocationReservations", "cf", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumCopyReservationsByCategory", "c8", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumTitleAndLocationReservationsByCategory", "c9", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("MaximumIssuesByCategory", "ca", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("LoanFeeByCategory", "ch", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("SubscriptionFee", "ck", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("EnrolmentFee", "cl", ObjectHasChanged));
            BorrowerCategory.TagList.Add(new TagInfo("SubscriptionPeriod", "cm", ObjectHasChanged));

            BorrowerSubscription.TagList.Clear();
            BorrowerSubscription.Path = "../data+borrower";
            BorrowerSubscription.TagList.Add(new TagInfo("BorrowerNumber", "s0", ObjectHasChanged));
            BorrowerSubscription.TagList.Add(new TagInfo("Name", "s1", ObjectHasChanged));
            BorrowerSubscription.TagList.Add(new TagInfo("Initials", "sf", ObjectHasChanged));
            BorrowerSubscription.TagList.Add(new TagInfo("Title", "sg", ObjectHasChanged));
            BorrowerSubscription.TagList.Add(new TagInfo("Site", "sh", ObjectHasChanged));
            // Position 5 of this list. Writer emits it whenever the element count exceeds 191.
            BorrowerSubscription.TagList.Add( new TagInfo("Image", "IM", ObjectHasChanged) );
            // Position 6 has an empty default tag. With PaymentsPerLocation false, Writer treats
            // an empty tag here as absent and drops the element count to 193, so a default setup
            // is written with 193 elements.
            BorrowerSubscription.TagList.Add(new TagInfo("DateOfBirth", string.Empty, ObjectHasChanged));

            Fines.TagList.Clear();
            Fines.Path = "../data+fines";
            Fines.TagList.Add(new TagInfo("BorrowerNumber", "b0", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("CopyNumber", "b1", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("FineIncurred", "b2", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("FinePaid", "b3", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("DatePaid", "b4", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("TimePaid", "b5", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("Balance", "b6", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("DueDate", "b7", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("DueTime", "b8", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("ReturnedDate", "b9", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("ReturnedTime", "ba", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("ReturnedAtSite", "bb", ObjectHasChanged));
            Fines.TagList.Add(new TagInfo("CopyTitle", "bc", ObjectHasChanged));

            CopyReservations.TagList.Clear();
            CopyReservations.Path = "../data+reserv>copy";
            CopyReservations.TagList.Add(new TagInfo("CopyNumber", "r0", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("BorrowerNumber", "r1", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("ReservationType", "rc", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("ReservationSite", "r2", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("LoanCategory", "r3", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("ReservationDate", "r4", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("ReservationTime", "r5", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("NotificationDate", "r6", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("ExpiryDate", "r7", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("ExpiryTime", "r8", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("Availability", "r9", ObjectHasChanged));
            CopyReservations.TagList.Add(new TagInfo("BorrowerCategory", "ra", ObjectHasChanged));

            TitleReservations.TagList.Clear();
            TitleReservations.Path = "../data+reserv>title";
            TitleReservations.TagList.Add(new TagInfo("CatalogueNumber", "rb", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("BorrowerNumber", "r1", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("ReservationType", "rc", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("ReservationSite", "r2", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("LoanCategory", "r3", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("ReservationDate", "r4", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("ReservationTime", "r5", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("NotificationDate", "r6", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("ExpiryDate", "r7", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("ExpiryTime", "r8", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("Availability", "r9", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("BorrowerCategory", "ra", ObjectHasChanged));
            TitleReservations.TagList.Add(new TagInfo("AssignedCopyNumber", "rd", ObjectHasChanged));

            Fees.TagList.Clear();
            Fees.Path = "../data+fees";
            Fees.TagList.Add(new TagInfo("BorrowerNumber", "m0", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("CopyNumber", "m1", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("Amount", "m2", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("AmountPaid", "m3", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("DatePaid", "m4", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("TimePaid", "m5", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("Balance", "m6", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("DateIssued", "m7", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("TimeIssued", "m8", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("IssuedAtSite", "m9", ObjectHasChanged));
            Fees.TagList.Add(new TagInfo("CopyTitle", "mb", ObjectHasChanged));

            Statistics.TagList.Clear();
            // Statistics gets its defaults here, and Reader keeps this path for files whose
            // parameter record has 182 or fewer elements.
            Statistics.Path = "../data+statics";
            Statistics.TagList.Add(new TagInfo("Location", "lo", ObjectHasChanged));
            Statistics.TagList.Add(new TagInfo("Date", "da", ObjectHasChanged));
            Statistics.TagList.Add(new TagInfo("DayNumber", "dn", ObjectHasChanged));
            Statistics.TagList.Add(new TagInfo("Transaction", "tr", ObjectHasChanged));
            Statistics.TagList.Add(new TagInfo("BorrowerCategory", "bc", ObjectHasChanged));
            Statistics.TagList.Add(new TagInfo("LoanCategory", "lc", ObjectHasChanged));
            Statistics.TagList.Add(new TagInfo("Counter", "co", ObjectHasChanged));
        }

        /// <summary>
        /// Reads records until the stream ends. Each record starts with a 16-bit type and a 16-bit
        /// length. The parameter record fills the settings, paths, tags and screens in one fixed
        /// order. The other types build library, category, fine-table and user objects, which are
        /// routed by record order through day and useDefaultTable.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Turned on by the first loan-category record. From then on, fine tables and fine days
            // go to the default fine tables instead of the current library.
            bool useDefaultTable = false;
            // Both type variables start at -1 cast to ObjectType. They are only reported through
            // IllegalObjectException when an unknown record type turns up.
            var objectType = unchecked((ObjectType) (-1));
            var previousObjectType = unchecked((ObjectType) (-1));
            var objectLength = 0;
            var previousObjectLength = 0;
            // Gives the weekday for the next AdloanTime record. Each library record resets it to
            // Sunday, and each time record advances it by one.
            Days day = Days.Sunday;
            // The loop runs until the position reaches the stream length. Every record must be
            // read to its end, or the next type and length are taken from the middle of a record.
            while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
            {
                // The record's starting offset is captured before the header is consumed, so the
                // exception for an unknown type can point at the start of the bad record.
                long objectPosition = binaryReader.BaseStream.Position;
                objectType = (ObjectType) binaryReader.ReadInt16();
                // Keeps the previous record's length, which is passed to IllegalObjectException as
                // context, before the new length is read.
                previousObjectLength = objectLength;
                objectLength = binaryReader.ReadInt16();

                switch (objectType)
                {
                    case ObjectType.AdloanParameters:
                    // In the parameter record, the length field is the number of elements the
                    // record holds. Later optional fields are read only if this count is large
                    // enough.
                    elementCount = objectLength;
                    // Each switch is a 16-bit value, and only exactly 1 loads as true. Values such
                    // as 0, 2 or -1 all load as false.
                    processFines = binaryReader.ReadInt16() == 1;
                    useCalendarForFines = binaryReader.ReadInt16() == 1;
                    useCalendarForReturnDates = binaryReader.ReadInt16() == 1;
                    checkCopyStatusOnTransactions = binaryReader.ReadInt16() == 1;
                    roundingMethod = (RoundingType) binaryReader.ReadInt16();
                    // PelnemexFileIO.StringReader decodes each string in the character set chosen
                    // from the magic value. Every string here is read in strict record order, so
                    // adding or moving a read shifts every field after it.
                    messagesFile = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    defaultLoanCategory = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    // The screens are replaced rather than merged. The twelve added next take
                    // positions 0 to 11, which Writer's first screen loop relies on.
                    screenList.Clear();
                    screenList.Add(new AdCircScreen("issueScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("renewalScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("dischargeScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("copyReservationScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("globalReservationScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("locationSpecificReservationScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("locationAndLoanCategorySpecificReservationScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("cancelReservationScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("interSiteIssueScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("interSiteReceiptScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("rapidDischargeScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("finesPaymentScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    // Each data file's block is its path followed by its main tags. The tag list
                    // is cleared first, so the file's tags replace the InitFiles defaults position
                    // for position.
                    Catalogue.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Catalogue.TagList.Clear();
                    Catalogue.TagList.Add(new TagInfo("CatalogueNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Catalogue.TagList.Add(new TagInfo("Title", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Catalogue.TagList.Add(new TagInfo("CopyNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Catalogue.TagList.Add(new TagInfo("LoanCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Catalogue.TagList.Add(new TagInfo("Message", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Catalogue.TagList.Add(new TagInfo("MessageStatus", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    // Twenty-nine Copies tags are read here, positions 0 to 28. OverdueCount and
                    // ShelfMark are appended further down.
                    Copies.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Copies.TagList.Clear();
                    Copies.TagList.Add(new TagInfo("CopyNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("CatalogueNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("CopyTitle", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("LoanStatus", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("DateReturned", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("TimeReturned", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("DateDue", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("TimeDue", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("DateIssued", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("TimeIssued", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("LoanCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("ReservedCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("PreviousBorrower", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("PrecedingBorrower", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("CurrentSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("DestinationSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("HomeSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("Message", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("MessageStatus", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("ReservedForBorrower", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("RenewalCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IssueCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IssueDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IssueTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IntersiteSendDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IntersiteSendTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IntersiteReceiveDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Copies.TagList.Add(new TagInfo("IntersiteReceiveTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    // Sixteen BorrowerStatus tags are read here. Positions 16 to 25 are appended
                    // later in the record.
                    BorrowerStatus.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    BorrowerStatus.TagList.Clear();
                    BorrowerStatus.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("BorrowerName", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("SubscriptionExpiryDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("BorrowerCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("Message", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("MessageStatus", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("ReservationCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("LoanCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TotalReservedCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TotalIssueCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TotalCopyReservedCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TotalTitleReservedCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TotalTitleAndLocationReservedCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("CopyReservationByCategoryCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TitleLocationReservationByCategoryCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("IssuedByCategoryCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    BorrowerCategory.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    BorrowerCategory.TagList.Clear();
                    BorrowerCategory.TagList.Add(new TagInfo("BorrowerCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("LoanCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("ReservationPeriod", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("FixedReturnDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("FixedReturnTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("LoanPeriod", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("TimeUnit", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("FineTable", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumReservations", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumIssue", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumCopyReservations", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumTitleReservations", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumTitleAndLocationReservations", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumCopyReservationsByCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumTitleAndLocationReservationsByCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("MaximumIssuesByCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    // Only five subscription tags are in the main block. Image and DateOfBirth
                    // arrive at the very end, depending on the element count.
                    BorrowerSubscription.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    BorrowerSubscription.TagList.Clear();
                    BorrowerSubscription.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerSubscription.TagList.Add(new TagInfo("Name", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerSubscription.TagList.Add(new TagInfo("Initials", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerSubscription.TagList.Add(new TagInfo("Title", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerSubscription.TagList.Add(new TagInfo("Site", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    // Twelve fine tags are read here. CopyTitle becomes position 12 further down.
                    Fines.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Fines.TagList.Clear();
                    Fines.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("CopyNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("FineIncurred", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("FinePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("DatePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("TimePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("Balance", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("DueDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("DueTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("ReturnedDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("ReturnedTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("ReturnedAtSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    CopyReservations.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    CopyReservations.TagList.Clear();
                    CopyReservations.TagList.Add(new TagInfo("CopyNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("ReservationType", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("ReservationSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("LoanCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("ReservationDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("ReservationTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("NotificationDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("ExpiryDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("ExpiryTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("Availability", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    CopyReservations.TagList.Add(new TagInfo("BorrowerCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    TitleReservations.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    TitleReservations.TagList.Clear();
                    TitleReservations.TagList.Add(new TagInfo("CatalogueNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("ReservationType", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("ReservationSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("LoanCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("ReservationDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("ReservationTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("NotificationDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("ExpiryDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("ExpiryTime", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("Availability", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("BorrowerCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    // OverdueCount is stored after the title reservations, not with the other
                    // Copies tags. Appending it here makes it position 29, which Writer emits at
                    // the same point in the stream.
                    Copies.TagList.Add(new TagInfo("OverdueCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));

                    Fees.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Fees.TagList.Clear();
                    Fees.TagList.Add(new TagInfo("BorrowerNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("CopyNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("Amount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("AmountPaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("DatePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("TimePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("Balance", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("DateIssued", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("TimeIssued", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("IssuedAtSite", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    // Becomes screen position 12. Writer emits screenList[12] at this point in the
                    // record.
                    screenList.Add(new AdCircScreen("loanFeesPaymentScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    // These appends extend several lists at once, in record order:
                    // BorrowerCategory position 16, BorrowerStatus 16 and 17, TitleReservations
                    // 12, Fees 10 and Fines 12. Writer emits them in the same sequence.
                    BorrowerCategory.TagList.Add(new TagInfo("LoanFeeByCategory", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("IssuesCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("RenewalsCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    TitleReservations.TagList.Add(new TagInfo("AssignedCopyNumber", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fees.TagList.Add(new TagInfo("CopyTitle", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    Fines.TagList.Add(new TagInfo("CopyTitle", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    // Screens at positions 13 to 16, which Writer's second screen loop covers.
                    screenList.Add(new AdCircScreen("loginScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("menuScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("borrowerInformationScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    screenList.Add(new AdCircScreen("subscriptionFeePaymentScreen", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    // BorrowerStatus positions 18 to 24, written back by Writer in one loop.
                    BorrowerStatus.TagList.Add(new TagInfo("InvoiceDate", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("InvoiceBalance", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("LastAmountPaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("DatePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("TimePaid", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("ClaimCount", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerStatus.TagList.Add(new TagInfo("DateClaimed", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    // BorrowerCategory positions 17 to 19. They are the last tags before the
                    // issue-slip switch.
                    BorrowerCategory.TagList.Add(new TagInfo("SubscriptionFee", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("EnrolmentFee", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    BorrowerCategory.TagList.Add(new TagInfo("SubscriptionPeriod", PelnemexFileIO.StringReader(binaryReader, characterSet), ObjectHasChanged));
                    // The issue-slip switch comes after all of the tag strings. Like the leading
                    // switches, only 1 loads as true.
                    printIssueSlips = binaryReader.ReadInt16() == 1;

                    // One Adapl string for each of nine data files in a fixed order. Statistics
                    // has none.
                    Catalogue.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Copies.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    BorrowerStatus.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    BorrowerCategory.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    BorrowerSubscription.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Fines.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    CopyReservations.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    TitleReservations.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    Fees.Adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    
                    // The statistics tags are always rebuilt. Each one gets either a stored string
                    // or an empty string, so the list always ends up with seven tags at positions
                    // 0 to 6.
                    Statistics.TagList.Clear();
                    // The path is read only for counts above 182. Otherwise Statistics.Path keeps
                    // the default set by InitFiles.
                    if (elementCount > 182)
                        Statistics.Path = PelnemexFileIO.StringReader(binaryReader, characterSet);
                    // Each later field exists only if the element count passes its threshold. With
                    // a count of 185, for example, the path, Location and Date are read, while
                    // DayNumber through DateOfBirth become empty strings and PaymentsPerLocation
                    // is not read.
                    var value = elementCount > 183 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("Location",value, ObjectHasChanged));
                    value = elementCount > 184 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("Date", value, ObjectHasChanged));
                    value = elementCount > 185 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("DayNumber", value, ObjectHasChanged));
                    value = elementCount > 186 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("Transaction", value, ObjectHasChanged));
                    value = elementCount > 187 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("BorrowerCategory", value, ObjectHasChanged));
                    value = elementCount > 188 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("LoanCategory", value, ObjectHasChanged));
                    value = elementCount > 189 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    Statistics.TagList.Add(new TagInfo("Counter", value, ObjectHasChanged));
                    value = elementCount > 190 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    // Appended as BorrowerStatus position 25, so that list always ends with 26
                    // tags after a parameter record.
                    BorrowerStatus.TagList.Add(new TagInfo("LastTransactionDate", value, ObjectHasChanged));
                    value = elementCount > 191 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    // ShelfMark becomes Copies position 30 even when empty. This keeps the
                    // position Writer uses valid.
                    Copies.TagList.Add(new TagInfo("ShelfMark", value, ObjectHasChanged));
                    value = elementCount > 192 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    BorrowerSubscription.TagList.Add(new TagInfo("Image", value, ObjectHasChanged));
                    value = elementCount > 193 ? PelnemexFileIO.StringReader(binaryReader, characterSet) : string.Empty;
                    BorrowerSubscription.TagList.Add(new TagInfo("DateOfBirth", value, ObjectHasChanged));
                    // Only records with all 195 elements carry this flag. For shorter records the
                    // field keeps its current value.
                    if (elementCount > 194)
                        paymentsPerLocation = binaryReader.ReadInt16() == 1;
                    // After the read, every field is held in memory, with absent ones defaulted.
                    // The count is reset to the full layout, so a later Writer starts from 195
                    // before applying its own reductions.
                    elementCount = 195;
                    break;
                    case ObjectType.AdloanLibrary:
                        // A new library starts a new group. Following time records number their
                        // days from Sunday again, and fine tables go back to this library rather
                        // than to the default list.
                        day = Days.Sunday;
                        useDefaultTable = false;
                        // The record length is handed to LibraryInfo, which reads its own content
                        // from the shared reader.
                        LibraryInfo libraryInfo = new LibraryInfo(string.Empty, objectLength);
                        libraryInfo.Reader(binaryReader, characterSet);
                        Add(libraryInfo);
                        
                    // Opening times that the library read itself are connected to the forwarding
                    // handler, so edits to them mark this setup as changed.
                    foreach (OpeningTimeInfo openingTimeInfo in libraryInfo.OpeningTimeList)
                    {
                            openingTimeInfo.ObjectChanged = AdCircInfo_ObjectChanged;
                    }
                        break;

                    case ObjectType.AdloanTime:
                        // Each time record takes the current day and then advances it. The first
                        // time record after a library gets Sunday, the next gets the following
                        // Days value, and so on.
                        OpeningTimeInfo openingTime = new OpeningTimeInfo(day, 0, 0, 0, objectLength);
                        openingTime.ObjectChanged = AdCircInfo_ObjectChanged;
                        day = day + 1;
                        openingTime.Reader(binaryReader, characterSet);
                        // Goes to the most recently read library. A time record therefore needs a
                        // library record before it in the file.
                        Add(openingTime);
                        break;

                    case ObjectType.AdloanFine:
                        FineTableInfo fineTableInfo = new FineTableInfo(string.Empty, objectLength);
                        fineTableInfo.ObjectChanged = AdCircInfo_ObjectChanged;
                        fineTableInfo.Reader(binaryReader, characterSet);
                        // The destination depends on whether a loan-category record has been seen.
                        // Before that, a table belongs to the current library. After it, the table
                        // belongs to the default fine tables.
                        if (useDefaultTable)
                        {
                            defaultFineTableList.Add(fineTableInfo);
                        }
                        else
                        {
                            Add(fineTableInfo);
                        }
                        break;

                    case ObjectType.AdloanFineDay:
                        FineInfo fineInfo = new FineInfo(objectLength);
                        fineInfo.ObjectChanged = AdCircInfo_ObjectChanged;
                        fineInfo.Reader(binaryReader, characterSet);
                        if (useDefaultTable)
                        {
                            // In the default phase, a fine day belongs to the last default fine
                            // table read. That phase therefore needs an AdloanFine record before
                            // any fine-day record.
                            defaultFineTableList[defaultFineTableList.Count - 1].Add(fineInfo);
                        }
                        else
                        {
                            Add(fineInfo);
                        }
                        break;

                    case ObjectType.AdLoanLoanCategory:
                        // Writer emits loan categories after all libraries and before the default
                        // fine tables. The first category therefore marks the point where fine
                        // tables stop belonging to libraries.
                        useDefaultTable = true;
                        // The category record holds a single string: the category name.
                        loanCategories.Add(new LoanCategory(PelnemexFileIO.StringReader(binaryReader, characterSet)));
                        break;

                    case ObjectType.AdloanUser:
                        AdCircUserInfo userInfo = new AdCircUserInfo(objectLength);
                        userInfo.ObjectChanged = AdCircInfo_ObjectChanged;
                        userInfo.Reader(binaryReader, characterSet);
                        // Users are added through the UserList property, which returns the same
                        // list that Writer later saves.
                        UserList.Add(userInfo);
                        break;

                    case ObjectType.AdloanException:
                        // Opening exceptions and closed periods are connected to the forwarding
                        // handler before reading, then attached to the last library read.
                        var openingExceptionInfo = new OpeningExceptionInfo(objectLength) {ObjectChanged = AdCircInfo_ObjectChanged };
                        openingExceptionInfo.Reader(binaryReader, characterSet);
                        Add( openingExceptionInfo );
                        break;

                    case ObjectType.AdloanClosedPeriod:
                        var closedPeriodInfo = new ClosedPeriodInfo(objectLength) { ObjectChanged = AdCircInfo_ObjectChanged };
                        closedPeriodInfo.Reader(binaryReader, characterSet);
                        Add( closedPeriodInfo );
                        break;

                    default:
                        // Any unknown record type stops the load. The exception reports the type,
                        // its offset, the path, and the previous type and length.
                        throw new IllegalObjectException(objectType, objectPosition, PhysicalPath, previousObjectType, previousObjectLength);
                }

            }
        }

        /// <summary>
        /// Signature for child objects' ObjectChanged callbacks. Any child change is reported as a
        /// change of the whole setup.
        /// </summary>
        void AdCircInfo_ObjectChanged(object sender)
        {
            OnObjectChanged(this);
        }

        /// <summary>
        /// Has the shape of a standard event handler. It forwards in the same way as the other two
        /// handlers.
        /// </summary>
        private void SubObjectChanged(object sender, EventArgs e)
        {
            OnObjectChanged(this);    
        }

        /// <summary>
        /// Parameterless form passed to TagInfo and AdCircScreen, so tag and screen edits also mark
        /// the setup as changed.
        /// </summary>
        void ObjectHasChanged()
        {
            OnObjectChanged(this);
        }

        /// <summary>
        /// Writes a 16-bit marker chosen by the current character set, then the records encoded in
        /// that same set. If the character set is none of the three listed, no marker is written
        /// before the records.
        /// </summary>
        public override void Writer() 
        {
            using (Stream stream = ioAdapter.OpenFile(PhysicalPath, IOFileMode.Create, IOFileAccess.ReadWrite ))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(stream))
                {
                    switch (pelnemexFileIoCharacterSet)
                    {
                        case CharacterSet.Oem:
                            binaryWriter.Write((short)32766);
                            break;
                        case CharacterSet.Ansi:
                            binaryWriter.Write((short)32756);
                            break;
                        case CharacterSet.Utf8:
                            binaryWriter.Write((short)32746);
                            break;
                    }
                    Writer(binaryWriter, pelnemexFileIoCharacterSet);
                }
            }
        }

        /// <summary>
        /// Sorts the lists and writes the parameter record in the same field order Reader consumes.
        /// It then writes libraries, loan-category records, default fine tables and users. Reader
        /// routes fine tables by their position relative to the category records, so this order
        /// must be kept.
        /// </summary>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet) 
        {
            // Sorting changes the in-memory order of these lists, not just the order in the file.
            libraryList.Sort();
            userInfoList.Sort();
            loanCategories.Sort();
            defaultFineTableList.Sort();
            foreach(LibraryInfo libraryInfo in libraryList)
            {
                libraryInfo.FineTableList.Sort();
            }
            // The element count is narrowed only while this record is written. The saved value is
            // restored afterwards.
            var storedElementCount = elementCount;
            // The count shrinks when trailing fields carry nothing. Starting from 195 with
            // PaymentsPerLocation false, it becomes 194, and if the DateOfBirth tag is null or
            // empty as well, it becomes 193. With PaymentsPerLocation true it stays 195, even if
            // DateOfBirth is empty.
            if (elementCount > 194 && !paymentsPerLocation)
            {
                elementCount = Math.Min(elementCount, 194);
                // Position 6 of the subscription tags is DateOfBirth, the field gated by a count
                // above 193.
                if (elementCount > 193 && string.IsNullOrEmpty(BorrowerSubscription.TagList[6].Tag))
                {
                    elementCount = Math.Min(elementCount, 193);
                }
            }
            binaryWriter.Write((short)ObjectType.AdloanParameters);
            // The element count fills the record's length slot, which Reader takes back as its
            // element count.
            binaryWriter.Write((short)elementCount);
            binaryWriter.Write(processFines ? (short)1 : (short)0);
            binaryWriter.Write(useCalendarForFines ? (short)1 : (short)0);
            binaryWriter.Write(useCalendarForReturnDates ? (short)1 : (short)0);
            binaryWriter.Write(checkCopyStatusOnTransactions ? (short)1 : (short)0);
            binaryWriter.Write((short)roundingMethod);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, messagesFile);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, defaultLoanCategory);
            // Screen positions 0 to 11, matching the twelve screens Reader adds first.
            for( int i = 0; i < 12; i++ )
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, screenList[i].Name);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Catalogue.Path);
            for (int i = 0; i < 6; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, Catalogue.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Copies.Path);
            // Copies positions 0 to 28. Positions 29 and 30 are written at the points where Reader
            // expects them.
            for (var i = 0; i < 29; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, Copies.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.Path);
            for (var i = 0; i < 16; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.Path);
            for (int i = 0; i < 16; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerSubscription.Path);
            for (int i = 0; i < 5; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerSubscription.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fines.Path);
            for (int i = 0; i < 12; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fines.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, CopyReservations.Path);
            for (int i = 0; i < 12; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, CopyReservations.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, TitleReservations.Path);
            for (int i = 0; i < 12; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, TitleReservations.TagList[i].Tag);
            // OverdueCount is written between the title-reservation block and the fees block, the
            // same spot where Reader appends it.
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Copies.TagList[29].Tag);

            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fees.Path);
            for (int i = 0; i < 10; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fees.TagList[i].Tag);
            // This sequence mirrors Reader's appended fields exactly: screen 12, BorrowerCategory
            // 16, BorrowerStatus 16 and 17, TitleReservations 12, Fees 10, then Fines 12.
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, screenList[12].Name);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.TagList[16].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.TagList[16].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.TagList[17].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, TitleReservations.TagList[12].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fees.TagList[10].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fines.TagList[12].Tag);
            // Screen positions 13 to 16. The list must hold at least 17 screens.
            for (int i = 13; i < 17; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, screenList[i].Name);
            // BorrowerStatus positions 18 to 24, seven tags.
            for (int i = 18; i < 25; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.TagList[17].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.TagList[18].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.TagList[19].Tag);
            // Written as 1 or 0. Reader loads only 1 as true, so the value round-trips.
            binaryWriter.Write(printIssueSlips ? (short)1 : (short)0);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Catalogue.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Copies.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerCategory.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerSubscription.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fines.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, CopyReservations.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, TitleReservations.Adapl);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Fees.Adapl);
            // The statistics path, its seven tags and LastTransactionDate are written without a
            // check. Starting from 195, as both constructor and Reader leave the count, the
            // written count is 193 or more, which is above every threshold Reader applies to them.
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, Statistics.Path);
            for (int i = 0; i < 7; i++)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, Statistics.TagList[i].Tag);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerStatus.TagList[25].Tag);
            // ShelfMark and Image are written together when the count exceeds 191, which holds for
            // 193, 194 and 195.
            if (elementCount > 191)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, Copies.TagList[30].Tag);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerSubscription.TagList[5].Tag);
            }
            // DateOfBirth is written only when the narrowed count is above 193. When it is left
            // out, Reader sees a count of 193 and loads an empty string for it.
            if (elementCount > 193)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, BorrowerSubscription.TagList[6].Tag);
            }

            // The payments flag is the last parameter field. It is present only in the 195-element
            // form.
            if (elementCount > 194)
            {
                binaryWriter.Write(paymentsPerLocation ? (short)1 : (short)0);
            }
            // Restores the count so that narrowing for this save does not affect later saves or
            // edits.
            elementCount = storedElementCount;

            // Each library writes its own records, including the opening-time and fine data that
            // Reader attaches back to it.
            foreach (LibraryInfo libraryInfo in libraryList)
                libraryInfo.Writer(binaryWriter, characterSet);
            foreach (LoanCategory loanCategory in loanCategories)
            {
                // Header type, then length 1, then the name. This matches Reader, which reads one
                // string for this record type.
                binaryWriter.Write((short)ObjectType.AdLoanLoanCategory);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, loanCategory.Name);
            }
            // Written after the loan categories, so Reader puts them in the default list rather
            // than in the last library.
            foreach (FineTableInfo fineTableInfo in defaultFineTableList)
                fineTableInfo.Writer(binaryWriter, characterSet);
            // Users come last. AdloanUser records do not depend on the default-table state.
            foreach (AdCircUserInfo userInfo in userInfoList)
                userInfo.Writer(binaryWriter, characterSet);
        }

        /// <summary>
        /// The Add overloads route records read from the file. A library is appended to the list,
        /// and every other kind is attached to the last library, which must already exist.
        /// </summary>
        void Add(LibraryInfo libraryInfo)
        {
            libraryList.Add(libraryInfo);
        }

        void Add(OpeningTimeInfo openingTimeInfo)
        {
            // The last library receives the opening time. The day was assigned before the time's
            // own content was read.
            libraryList[libraryList.Count - 1].Add(openingTimeInfo);
        }

        void Add(ClosedPeriodInfo closedPeriodInfo)
        {
            libraryList[libraryList.Count - 1].Add( closedPeriodInfo );
        }
        /// <summary>
        /// Unlike the other attachments, fine tables go into the library's FineTableList, which
        /// Writer sorts before saving.
        /// </summary>
        void Add(FineTableInfo fineTableInfo)
        {
            libraryList[libraryList.Count - 1].FineTableList.Add(fineTableInfo);
        }

        void Add(FineInfo fineInfo)
        {
            // A fine day outside the default phase is handed to the last library's own Add.
            libraryList[libraryList.Count - 1].Add(fineInfo);
        }

        void Add(OpeningExceptionInfo openingExceptionInfo)
        {
            libraryList[libraryList.Count - 1].Add(openingExceptionInfo);
        }

        /// <summary>
        /// Reload has an empty body for this setup. State changes only through the constructors,
        /// Reader and the public members.
        /// </summary>
        public override void Reload()
        {
        }

        /// <summary>
        /// Performs no checks. Reading or writing a setup is not preceded by any validation here.
        /// </summary>
        public override void Validate()
        {
        }

        /// <summary>
        /// The added table is saved with the default fine tables after the loan categories. The
        /// setup is marked as changed right away.
        /// </summary>
        public void AddFineTable(FineTableInfo fineTable)
        {
            defaultFineTableList.Add(fineTable);
            OnObjectChanged(this);
        }

        /// <summary>
        /// The new user is connected to the forwarding handler before it is added. Later edits to
        /// it, as well as the addition itself, mark the setup as changed. The same instance is
        /// returned so the caller can fill it in.
        /// </summary>
        public AdCircUserInfo AddUser(string name)
        {
            var adCircUserInfo = new AdCircUserInfo(name) {ObjectChanged = AdCircInfo_ObjectChanged};
            userInfoList.Add(adCircUserInfo);
            OnObjectChanged(this);
            return adCircUserInfo;
        }
    }
}
