namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for weekday opening time configuration
    /// </summary>
    [Serializable]
    public class OpeningTimeInfo : PelnemexObject
    {
        /// <summary>
        /// Readonly and never part of the stream. The day is fixed when the object is built.
        /// </summary>
        private readonly Days day;
        private short openingTime;
        private short closingTime;
        private short returnTime;
        /// <summary>
        /// Holds the extra fourth short of a four-element record so it is written back unchanged.
        /// </summary>
        private short padding;
        /// <summary>
        /// Three fields follow the element count: opening time, closing time and return time.
        /// </summary>
        private const int DefaultElementCount = 3;
        /// <summary>
        /// Written as a little-endian short, giving the bytes 68,00.
        /// </summary>
        private const short MagicNumber = 104;

        /// <summary>
        /// Day of Week.
        /// </summary>
        public Days Day
        {
            get { return day; }
        }

        /// <summary>
        /// Number of minutes from start of day to opening time
        /// </summary>
        public short OpeningTime
        {
            // Minutes after midnight; for example 540 is 09:00 and 1020 is 17:00.
            get { return openingTime; }
            set
            {
                // Setting the same value again raises no ObjectChanged.
                if (value != openingTime)
                {
                    openingTime = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Number of minutes from start of day to closing time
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
        /// Number of minutes from start of day before materials must be returned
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
        /// Create new object.
        /// </summary>
        /// <param name="day">Weekday.</param>
        /// <param name="openingTime">Number of minutes from start of day to opening time.</param>
        /// <param name="closingTime">Number of minutes from start of day to closing time.</param>
        /// <param name="returnTime">Number of minutes from start of day before materials must be returned.</param>
        public OpeningTimeInfo(Days day, short openingTime, short closingTime, short returnTime)
            : this(day, openingTime, closingTime, returnTime, DefaultElementCount)
        {
        }

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="day">Weekday.</param>
        /// <param name="openingTime">Number of minutes from start of day to opening time.</param>
        /// <param name="closingTime">Number of minutes from start of day to closing time.</param>
        /// <param name="returnTime">Number of minutes from start of day before materials must be returned.</param>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public OpeningTimeInfo(Days day, short openingTime, short closingTime, short returnTime, int elementCount)
            : base()
        {
            // elementCount must be set at construction, since Reader and Writer use it to decide
            // whether the padding short is present.
            this.elementCount = elementCount;
            this.day = day;
            this.openingTime = openingTime;
            this.closingTime = closingTime;
            this.returnTime = returnTime;
        }

        /// <summary>
        /// Reads the most optimized version from stream
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Note: element with 4 elements containes padding
            // @opening_time                 short
            // @closing_time                 short
            // @return_time                  short

            openingTime = binaryReader.ReadInt16();
            // Reads the fields in the order Writer writes them. The magic number and element count
            // are not read here.
            closingTime = binaryReader.ReadInt16();
            returnTime = binaryReader.ReadInt16();
            // Only a record with more than three elements carries the padding short. With the
            // default count nothing further is read.
            if (elementCount > DefaultElementCount)
            {
                padding = binaryReader.ReadInt16();
            }
        }

        /// <summary>
        /// Write the most optimized version to stream.
        /// </summary>
        /// <param name="binaryWriter">Stream writer.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // @magic        magic_number                  yes
            // @element_cnt  short                         yes
            // @opening_time                 short            yes
            // @closing_time                 short            yes
            // @return_time                  short            yes

            //@magic        magic_number                  68,0 yes      ; Opening time (104)
            //@element_cnt  short                         3,0 yes
            //@opening_time                 short            540,0 yes
            //@closing_time                 short            1020,0 yes
            //@return_time                  short            1020,0 yes

            binaryWriter.Write(MagicNumber);
            // With the default count the record begins 68,00,03,00.
            binaryWriter.Write((short)elementCount);
            binaryWriter.Write(openingTime);
            binaryWriter.Write(closingTime);
            binaryWriter.Write(returnTime);
            // Mirrors Reader, so a four-element record round-trips with its padding, while new
            // objects write three fields.
            if (elementCount > DefaultElementCount)
            {
                binaryWriter.Write(padding);
            }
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
        /// Formatted contents for logging
        /// </summary>
        /// <returns>DayOfWeek, OpeningTime, ClosingTime and ReturnTime.</returns>
        public override string ToString()
        {
            return "Day: " + Day + ", Opening: " + OpeningTime + ", Closing: " + ClosingTime + ", Return before: " + ReturnTime;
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
