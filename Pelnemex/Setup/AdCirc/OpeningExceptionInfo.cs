namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for opening time exception configuration
    /// </summary>
    [Serializable]
    public class OpeningExceptionInfo : PelnemexObject
    {
        /// <summary>
        /// Four fields follow the element count: date, opening time, closing time and return time.
        /// </summary>
        private const int DefaultElementCount = 4;
        /// <summary>
        /// Written as a little-endian short, giving the bytes 69,00.
        /// </summary>
        private const short MagicNumber = 105;
        private string date;
        /// <summary>
        /// Times are minutes after midnight; for example 540 is 09:00 and 1020 is 17:00.
        /// </summary>
        private short openingTime;
        private short closingTime;
        private short returnTime;

        /// <summary>
        /// Create new object.
        /// </summary>
        public OpeningExceptionInfo()
            : this(DefaultElementCount)
        {
        }

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public OpeningExceptionInfo(int elementCount)
            : base()
        {
            // Written back as a short by Writer, so it must fit in 16 bits.
            this.elementCount = elementCount;
        }

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="date">Date to for the exception configuration.</param>
        /// <param name="openingTime">Number of minutes from start of day to opening time.</param>
        /// <param name="closingTime">Number of minutes from start of day to closing time.</param>
        /// <param name="returnTime">Number of minutes from start of day before materials must be returned.</param>
        public OpeningExceptionInfo(string date, short openingTime, short closingTime, short returnTime)
            : this()
        {
            // Chained through this(), so elementCount is 4. Fields are set directly and raise no
            // ObjectChanged.
            this.date = date;
            this.openingTime = openingTime;
            this.closingTime = closingTime;
            this.returnTime = returnTime;
        }

        /// <summary>
        /// Returns the current object as a string.
        /// </summary>
        /// <returns>Date and times in a string.</returns>
        public override string ToString()
        {
            // Example output: "Date: 2002-01-01, Opening: 540, Closing 1020, Return 1020".
            return String.Format("Date: {0}, Opening: {1}, Closing {2}, Return {3}",
                                 date, openingTime, closingTime, returnTime);
        }

        /// <summary>
        /// Date to for the exception configuration.
        /// </summary>
        public string Date
        {
            get { return date; }
            set
            {
                // Setting the same value again raises no ObjectChanged. This holds for all four
                // properties.
                if (value != date)
                {
                    date = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Number of minutes from start of day to opening time.
        /// </summary>
        public short OpeningTime
        {
            get { return openingTime; }
            set
            {
                if (value != openingTime)
                {
                    openingTime = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Number of minutes from start of day to closing time.
        /// </summary>
        public short ClosingTime
        {
            get { return closingTime; }
            set
            {
                if (value != closingTime)
                {
                    closingTime = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Number of minutes from start of day before materials must be returned.
        /// </summary>
        public short ReturnTime
        {
            get { return returnTime; }
            set
            {
                if (value != returnTime)
                {
                    returnTime = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Reads the most optimized version from stream
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            //  @date                         string
            //  @opening_time                 short
            //  @closing_time                 short
            //  @return_time                  short
            date = PelnemexFileIO.StringReader(binaryReader, characterSet);
            // The date string comes first, then the three times as shorts in the order Writer
            // uses. The magic number and element count are not read here.
            openingTime = binaryReader.ReadInt16();
            closingTime = binaryReader.ReadInt16();
            returnTime = binaryReader.ReadInt16();
        }

        /// <summary>
        /// Write the most optimized version to stream.
        /// </summary>
        /// <param name="binaryWriter">Stream writer.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            //  @magic_number #MagicOpeningException
            //  @element_cnt  short                            yes
            //  @date                         string           yes_51c write_unchecked skip_bucket Date
            //  @opening_time                 short            yes
            //  @closing_time                 short            yes
            //  @return_time                  short            yes

            //  @magic_number #MagicOpeningException           69,0 yes      ; Opening exception - must be version >= 3.4.13 (105)
            //  @element_cnt  short                            4,0 yes
            //  @date                         string           10,0 "2002-01-01" yes_51c
            //  @opening_time                 short            540,0 yes
            //  @closing_time                 short            1020,0 yes
            //  @return_time                  short            1020,0 yes
            binaryWriter.Write(MagicNumber);
            // The element count is cast to short, so the default 4 writes as 04,00.
            binaryWriter.Write((short)elementCount);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, date);
            // The times are already shorts and are written without a cast, two bytes each; for
            // example 540 becomes 1c,02.
            binaryWriter.Write(openingTime);
            binaryWriter.Write(closingTime);
            binaryWriter.Write(returnTime);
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
