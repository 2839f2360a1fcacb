namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for fine configuration
    /// </summary>
    [Serializable]
    public class FineInfo : PelnemexObject
    {
        /// <summary>
        /// Two fields follow the element count: days and amount.
        /// </summary>
        private const int DefaultElementCount = 2;
        /// <summary>
        /// Written as a little-endian short, giving the bytes 6c,00.
        /// </summary>
        private const short MagicNumber = 108;
        /// <summary>
        /// Held as int but stored as a 16-bit short, so only -32768..32767 reads back unchanged.
        /// </summary>
        private int day;
        private int amount;

        /// <summary>
        /// Create new object.
        /// </summary>
        public FineInfo()
            : this(DefaultElementCount)
        {
        }

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public FineInfo(int elementCount)
            : base()
        {
            this.elementCount = elementCount;
        }

        /// <summary>
        /// Create new object using parameters
        /// </summary>
        /// <param name="day">Number of days between amount sets.</param>
        /// <param name="amount">The amount of a given currency for each going to next.</param>
        public FineInfo(int day, int amount)
            : this()
        {
            // Chained through this(), so elementCount is 2. The fields are set directly and raise
            // no ObjectChanged.
            this.day = day;
            this.amount = amount;
        }

        /// <summary>
        /// Number of days between amount sets.
        /// </summary>
        public int Day
        {
            get { return day; }
            set
            {
                // Setting the same value again raises no ObjectChanged.
                if (value != day)
                {
                    day = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// The amount of a given currency for each going to next amount.
        /// </summary>
        public int Amount
        {
            get { return amount; }
            set
            {
                if (value != amount)
                {
                    amount = value;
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
            //  @days         short                         yes
            //  @amount       short                         yes

            day = binaryReader.ReadInt16();
            // Reads days then amount, the order Writer uses. The magic number and element count
            // are not read here.
            amount = binaryReader.ReadInt16();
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
            //  @days         short                         yes
            //  @amount       short                         yes

            //  @magic        magic_number                  6c,0 yes      ; Period and amount combination of fines structure. (108)
            //  @element_cnt  short                         2,0 yes
            //  @days         short                         1,0 yes
            //  @amount       short                         50,0 yes
            binaryWriter.Write(MagicNumber);
            // The element count is cast to short, so the default 2 writes as 02,00.
            binaryWriter.Write((short)elementCount);
            // The casts keep the low 16 bits; for example 1 day and amount 50 give 01,00 and
            // 32,00.
            binaryWriter.Write((short)day);
            binaryWriter.Write((short)amount);
        }

        /// <summary>
        /// Formatted contents for logging
        /// </summary>
        /// <returns>Day and Amount.</returns>
        public override string ToString()
        {
            // Formats for logs, for example "Day: 1, Amount: 50".
            return "Day: " + day + ", Amount: " + amount;
        }

        /// <summary>
        /// Check for missing or error values in object and sub objects
        /// All mandatory values must be controled and missing values reported with Exception.
        /// Control for unique values should be done where the uncertanty exists.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
