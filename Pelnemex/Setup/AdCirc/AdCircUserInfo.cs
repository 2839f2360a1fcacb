namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class for circulation user configuration
    /// </summary>
    [Serializable]
    public class AdCircUserInfo : PelnemexObject, IComparable<AdCircUserInfo>
    {
        /// <summary>
        /// Used by the name constructor: a user record has no sub objects, so it counts as one
        /// element.
        /// </summary>
        private const int DefaultElementCount = 1;
        private const short MagicNumber = 109;
        private string name = string.Empty;

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="elementCount">Count for number of elements in current object and it's sub objects.</param>
        public AdCircUserInfo(int elementCount)
            : base()
        {
            this.elementCount = elementCount;
        }

        /// <summary>
        /// Create new object using parameters
        /// </summary>
        /// <param name="name">Name of the user.</param>
        public AdCircUserInfo(string name)
            : this(DefaultElementCount)
        {
            this.name = name;
        }

        /// <summary>
        /// Name of the user.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // The change notification fires only on a real change; string != compares by
                // value, so assigning an equal name raises nothing.
                if (value != name)
                {
                    name = value;
                    OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Compare the names of two users.
        /// </summary>
        /// <param name="other">User to compare with.</param>
        /// <returns>Less than zero, zero or greater than zero when this name sorts before, equal to or after the other name.</returns>
        public int CompareTo(AdCircUserInfo other)
        {
            // A null other sorts first. Ordinal comparison is case-sensitive and goes by character
            // code, so "a" sorts after "B"; a null name sorts before any string.
            return other == null ? 1 : String.CompareOrdinal(name, other.name);
        }

        /// <summary>
        /// Returns the current object as a string.
        /// </summary>
        /// <returns>Name of the user.</returns>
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
            // The count is stored as a 16-bit value; the cast keeps only the low 16 bits, so
            // counts above 32767 are not written as given.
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
