namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for loan category configuration
    /// </summary>
    [Serializable]
    public class LoanCategory : PelnemexObject
    {
        private const int DefaultElementCount = 1;
        private const short MagicNumber = 102;
        private string name;

        /// <summary>
        /// Create new object using parameters
        /// </summary>
        /// <param name="name">Name of the loan category.</param>
        public LoanCategory(string name)
            : base()
        {
            // Always one element, because a loan category holds no sub objects.
            elementCount = DefaultElementCount;
            this.name = name;
        }

        /// <summary>
        /// Name of the loan category.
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
        /// Returns the current object as a string.
        /// </summary>
        /// <returns>Name of the loan category.</returns>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Reads the most optimized version from stream
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            //  @name         string                        yes
            name = PelnemexFileIO.StringReader(binaryReader, characterSet);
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
            //  @name         string                        yes
            binaryWriter.Write(MagicNumber);
            // The count is stored as a 16-bit value; the cast keeps only the low 16 bits.
            binaryWriter.Write((short)elementCount);
            // Reader consumes only the name, so the caller must already have read the magic and
            // the count before calling it.
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, name);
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
