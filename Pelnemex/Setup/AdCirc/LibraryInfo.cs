namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for library (site) configuration.
    /// A library holds its weekly opening times, its opening exceptions, its closed periods and its fine tables.
    /// </summary>
    [Serializable]
    public class LibraryInfo : PelnemexObject, IComparable<LibraryInfo>
    {
        private const int DefaultElementCount = 1;
        private const short MagicNumber = 101;
        private string name;
        /// <summary>
        /// Writer emits these lists after the name in this order: opening times, opening
        /// exceptions, closed periods, fine tables. That order is the file layout.
        /// </summary>
        private readonly OpeningTimeInfoList openingTimeList = new OpeningTimeInfoList();
        private readonly OpeningExceptionList openingExceptionList = new OpeningExceptionList();
        private readonly ClosedPeriodInfoList closedPeriodList = new ClosedPeriodInfoList();
        private readonly FineTableList fineTableList = new FineTableList();

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="name">Name of the library.</param>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public LibraryInfo(string name, int elementCount)
            : base()
        {
            this.elementCount = elementCount;
            this.name = name;
        }

        /// <summary>
        /// Name of the library.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // The change notification fires only on a real change; an equal name raises
                // nothing.
                if (value != name)
                {
                    name = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Opening times of the library, one per day of the week from Sunday to Saturday.
        /// </summary>
        public OpeningTimeInfoList OpeningTimeList
        {
            get { return openingTimeList; }
        }

        /// <summary>
        /// Periods in which the library is closed.
        /// </summary>
        public ClosedPeriodInfoList ClosedPeriodList
        {
            get { return closedPeriodList; }
        }

        /// <summary>
        /// Fine tables of the library.
        /// </summary>
        public FineTableList FineTableList
        {
            get { return fineTableList; }
        }

        /// <summary>
        /// Set the opening time of a day of the week: replaces the opening time of the same day.
        /// </summary>
        /// <param name="openingTimeInfo">Opening time to set.</param>
        public void Add(OpeningTimeInfo openingTimeInfo)
        {
            // Keeps at most one opening time per Day. An entry for the same Day is replaced in
            // place and keeps its position, and a new day is appended. Writer follows list order,
            // so days added out of Sunday to Saturday order are written out of order.
            int index = openingTimeList.FindIndex(openingTime => openingTime.Day == openingTimeInfo.Day);

            if (index >= 0)
                openingTimeList[index] = openingTimeInfo;
            else
                openingTimeList.Add(openingTimeInfo);

            // Notifies on both replace and append.
            OnObjectChanged(this);
        }

        /// <summary>
        /// Add an opening exception.
        /// </summary>
        /// <param name="openingExceptionInfo">Opening exception to add.</param>
        public void Add(OpeningExceptionInfo openingExceptionInfo)
        {
            // No duplicate check is made; exceptions are written in the order they were added.
            openingExceptionList.Add(openingExceptionInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// Add a closed period.
        /// </summary>
        /// <param name="closedPeriodInfo">Closed period to add.</param>
        public void Add(ClosedPeriodInfo closedPeriodInfo)
        {
            closedPeriodList.Add(closedPeriodInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// Add a fine to the last fine table of the library.
        /// </summary>
        /// <param name="fineInfo">Fine to add.</param>
        public void Add(FineInfo fineInfo)
        {
            // Requires at least one fine table, and the fine goes to the most recently added one.
            // The change notification comes from that fine table's Add, not from the library.
            fineTableList[fineTableList.Count - 1].Add(fineInfo);
        }

        /// <summary>
        /// Compare the names of two libraries.
        /// </summary>
        /// <param name="other">Library to compare with.</param>
        /// <returns>Less than zero, zero or greater than zero when this name sorts before, equal to or after the other name.</returns>
        public int CompareTo(LibraryInfo other)
        {
            // A null other sorts first. The comparison is ordinal and case-sensitive, and a null
            // name sorts before any string.
            return other == null ? 1 : String.CompareOrdinal(name, other.name);
        }

        /// <summary>
        /// Returns the current object as a string.
        /// </summary>
        /// <returns>Name of the library.</returns>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Reads the most optimized version from stream.
        /// The sub objects follow as objects of their own and are added by the owner.
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            //  @name         string                        yes
            name = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        /// <summary>
        /// Write the most optimized version to stream, followed by the sub objects.
        /// </summary>
        /// <param name="binaryWriter">Stream writer.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            //  @magic        magic_number                  yes
            //  @element_cnt  short                         yes
            //  @name         string                        yes

            //  followed by the opening times (104) from Sunday to Saturday, the opening exceptions (105),
            //  the closed periods (106) and the fine tables (107), each fine table followed by its fines (108).
            binaryWriter.Write(MagicNumber);
            // The count is stored as a 16-bit value; the cast keeps only the low 16 bits.
            binaryWriter.Write((short)elementCount);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, name);

            // Keep this loop order: the reader of the file expects the sub objects in exactly this
            // sequence after the library record.
            foreach (OpeningTimeInfo openingTimeInfo in openingTimeList)
                openingTimeInfo.Writer(binaryWriter, characterSet);
            foreach (OpeningExceptionInfo openingExceptionInfo in openingExceptionList)
                openingExceptionInfo.Writer(binaryWriter, characterSet);
            foreach (ClosedPeriodInfo closedPeriodInfo in closedPeriodList)
                closedPeriodInfo.Writer(binaryWriter, characterSet);
            // Each fine table writes its own fines directly after itself.
            foreach (FineTableInfo fineTableInfo in fineTableList)
                fineTableInfo.Writer(binaryWriter, characterSet);
        }

        /// <summary>
        /// Check for missing or error values in object and sub objects
        /// All mandatory values must be controled and missing values reported with Exception.
        /// Control for unique values should be done where the uncertanty exists.
        /// </summary>
        public override void Validate()
        {
        }

        /// <summary>
        /// Notification that the object has changed.
        /// </summary>
        /// <param name="sender">Object sending notification.</param>
        public override void OnObjectChanged(object sender)
        {
            // With no subscriber the delegate is null, and calling it would throw.
            if (ObjectChanged != null)
                ObjectChanged(sender);
        }
    }
}
