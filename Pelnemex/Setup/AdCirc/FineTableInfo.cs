namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for fine table configuration.
    /// A fine table holds the period and amount combinations (<see cref="FineInfo"/>) of a fine.
    /// </summary>
    [Serializable]
    public class FineTableInfo : PelnemexObject, IComparable<FineTableInfo>
    {
        private const int DefaultElementCount = 1;
        private const short MagicNumber = 107;
        private string name;
        /// <summary>
        /// Changes made straight through FinesList raise no change notification; Add does.
        /// </summary>
        private readonly FinesList finesList = new FinesList();

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="name">Name of the fine table.</param>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public FineTableInfo(string name, int elementCount)
            : base()
        {
            this.elementCount = elementCount;
            this.name = name;
        }

        /// <summary>
        /// Name of the fine table.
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
        /// Period and amount combinations of the fine table.
        /// </summary>
        public FinesList FinesList
        {
            get { return finesList; }
        }

        /// <summary>
        /// Add a period and amount combination.
        /// </summary>
        /// <param name="fineInfo">Fine to add.</param>
        public void Add(FineInfo fineInfo)
        {
            // No duplicate check is made. Fines are written in the order they were added.
            finesList.Add(fineInfo);
            OnObjectChanged(this);
        }

        /// <summary>
        /// Compare the names of two fine tables.
        /// </summary>
        /// <param name="other">Fine table to compare with.</param>
        /// <returns>Less than zero, zero or greater than zero when this name sorts before, equal to or after the other name.</returns>
        public int CompareTo(FineTableInfo other)
        {
            // A null other sorts first. The comparison is ordinal and case-sensitive, and a null
            // name sorts before any string.
            return other == null ? 1 : String.CompareOrdinal(name, other.name);
        }

        /// <summary>
        /// Returns the current object as a string.
        /// </summary>
        /// <returns>Name of the fine table.</returns>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Reads the most optimized version from stream.
        /// The fines follow as objects of their own and are added by the owner.
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            //  @name         string                        yes
            name = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        /// <summary>
        /// Write the most optimized version to stream, followed by the fines.
        /// </summary>
        /// <param name="binaryWriter">Stream writer.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            //  @magic        magic_number                  yes
            //  @element_cnt  short                         yes
            //  @name         string                        yes
            //  followed by the fines (108) of the table.
            binaryWriter.Write(MagicNumber);
            // The count is stored as a 16-bit value; the cast keeps only the low 16 bits.
            binaryWriter.Write((short)elementCount);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, name);

            // Each fine is written as an object of its own (108) right after the table name, in
            // list order. Reader reads only the name, so the fines are not read back by this
            // object.
            foreach (FineInfo fineInfo in finesList)
                fineInfo.Writer(binaryWriter, characterSet);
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
