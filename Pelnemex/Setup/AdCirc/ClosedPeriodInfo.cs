namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for closed period configuration
    /// </summary>
    [Serializable]
    public class ClosedPeriodInfo : PelnemexObject
    {
        /// <summary>
        /// Two fields follow the element count in the record: start date and end date.
        /// </summary>
        private const int DefaultElementCount = 2;
        /// <summary>
        /// Written as a little-endian short, giving the bytes 6a,00.
        /// </summary>
        private const short MagicNumber = 106;
        string startDate;
        string endDate;

        /// <summary>
        /// Create new object.
        /// </summary>
        public ClosedPeriodInfo()
            : this(DefaultElementCount)
        {
        }

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public ClosedPeriodInfo(int elementCount)
            : base()
        {
            // Written back as a short by Writer, so it must fit in 16 bits.
            this.elementCount = elementCount;
        }

        /// <summary>
        /// Starting date for the closed period.
        /// This date and the ending date is interpreted as: This date is the first date covered by the closed period and 
        /// the ending date is the first date not covered by the closed period.
        /// </summary>
        public string StartDate
        {
            get { return startDate; }
            set
            {
                // Setting the same value again raises no ObjectChanged.
                if (value != startDate)
                {
                    startDate = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// The ending date of the closed period.
        /// </summary>
        public string EndDate
        {
            // The end date is the first date not covered, so 2007-01-27 to 2007-02-01 covers five
            // days.
            get { return endDate; }
            set
            {
                if (value != endDate)
                {
                    endDate = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Create new object using parameters
        /// </summary>
        /// <param name="startDate">Starting date for the closed period.</param>
        /// <param name="endDate">The ending date of the closed period.</param>
        public ClosedPeriodInfo(string startDate, string endDate)
            : this(DefaultElementCount)
        {
            // Fields are set directly, so building with dates raises no ObjectChanged.
            this.startDate = startDate;
            this.endDate = endDate;
        }

        /// <summary>
        /// Returns the current object as a string.
        /// </summary>
        /// <returns>Dates in a string.</returns>
        public override string ToString()
        {
            // A null date shows as an empty string, giving for example " - 2007-02-01".
            return startDate + " - " + endDate;
        }

        /// <summary>
        /// Reads the most optimized version from stream
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            //  @start_date   string                        yes_51c
            //  @end_date     string                        yes_51c
            startDate = PelnemexFileIO.StringReader(binaryReader, characterSet);
            // Reads the fields in the order Writer writes them. The magic number and element count
            // that Writer puts in front are not read here.
            endDate = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        /// <summary>
        /// Write the most optimized version to stream.
        /// </summary>
        /// <param name="binaryWriter">Stream writer.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            //  @magic        magic_number                  yes
            //  @element_cnt  short                         yes
            //  @start_date   string                        yes_51c
            //  @end_date     string                        yes_51c

            //  @magic        magic_number                  6a,0 yes      ; Closed period (106)
            //  @element_cnt  short                         2,0 yes
            //  @start_date   string                        17,0 "2007-01-27" yes_51c
            //  @end_date     string                        17,0 "2007-02-01" yes_51c
            binaryWriter.Write(MagicNumber);
            // With the default count the record starts 6a,00,02,00 before the two strings.
            binaryWriter.Write((short)elementCount);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, startDate);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, endDate);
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
            // Only raised when a handler is attached; with none the change is silent.
            if (ObjectChanged != null)
                ObjectChanged(sender);
        }
    }
}
