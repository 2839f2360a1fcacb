#region Using directives

using System;
using System.Collections.Generic;

using Pelnemex.Constants;
using System.IO;
using Pelnemex.Interfaces;

#endregion

namespace Pelnemex.Setup.ImportJob
{
    /// <summary>
    /// Source -> Destination pair 
    /// </summary>
	[Serializable]
	public class ImportPairInfo : PelnemexObject
	{
		#region member variables

		private int language;
		private MappingUpdateOptions appendOccurrence;

		private string source = string.Empty;
		private string destination = string.Empty;
		private string comment = string.Empty;

		#endregion

		#region Constructor

        /// <summary>
        /// Create an empty pair
        /// </summary>
        public ImportPairInfo () : base ()
        { 
			// A new pair counts only source and destination, so only those two are written.
			// Comment, language and the append option are written once their setters raise the
			// count.
			elementCount = 2 ;
        }

        /// <summary>
        /// Create a pair
        /// </summary>
        public ImportPairInfo (string source, string destination) : base ()
        {
			elementCount = 2 ;
			this.source = source ;
			this.destination = destination ;
        }
        
        /// <summary>
        /// Read the import pair
        /// </summary>
        public override void Reader (BinaryReader binaryReader, CharacterSet characterSet)
        {
			// Elements are read in the fixed order source, destination, comment, language, append
			// option. Any element at or past the count keeps its current value: with a count of 3,
			// language and the append option are not read.
			if (elementCount > 0)
				source = PelnemexFileIO.StringReader (binaryReader, characterSet);
			if (elementCount > 1)
				destination = PelnemexFileIO.StringReader (binaryReader, characterSet);
			if (elementCount > 2)
				comment = PelnemexFileIO.StringReader (binaryReader, characterSet);
            if (elementCount > 3)
                language = binaryReader.ReadInt32(); 
			if (elementCount > 4)
				appendOccurrence = (MappingUpdateOptions)binaryReader.ReadInt32(); 
        }

        /// <summary>
        /// Write the import pair
        /// </summary>
        public override void Writer (BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // The type code and count go first as Int16 values. The elements must follow in the
            // same order Reader expects them.
            binaryWriter.Write ((Int16)ObjectType.ImportTagPair);
            binaryWriter.Write ((Int16)elementCount);
			if (elementCount > 0)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, source);
			if (elementCount > 1)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, destination);
			if (elementCount > 2)
				PelnemexFileIO.StringWriter (binaryWriter, characterSet, comment);
            if (elementCount > 3)
                binaryWriter.Write (language);
            if (elementCount > 4)
                binaryWriter.Write ((int)appendOccurrence);
        }

		#endregion

		#region Properties

		/// <summary>
		/// Source tag
		/// </summary>
        public string Source
		{
			get { return source; }
			set
			{
				if (source != value)
				{
					source = value;
					OnObjectChanged ();
					// The count only grows, so setting Source never drops elements already counted
					// for writing.
					elementCount = Math.Max (elementCount, 1);
				}
			}
		}

		private void OnObjectChanged()
		{
			if (ObjectChanged != null)
				ObjectChanged(this);
		}

		/// <summary>
		/// Destination tag
		/// </summary>
		public string Destination
		{
			get { return destination; }
			set
			{
				if (destination != value)
				{
					destination = value;
					OnObjectChanged ();
					elementCount = Math.Max (elementCount, 2);
				}
			}
		}

		/// <summary>
		/// A comment forf this import pair
		/// </summary>
		public string Comment
		{
			get { return comment; }
			set
			{
				if (value != comment)
				{
					comment = value;
					OnObjectChanged ();
					elementCount = Math.Max (elementCount, 3);
				}
			}
		}

		#endregion

        public override string ToString()
        {
            return source + " -> " + destination;
        }

        public int Language
        {
            get { return language; }
            set
            { 
                // Assigning the value already held leaves the count unchanged. On a new pair,
                // setting language 0 keeps the count at 2, so language is not written.
                if (value != language)
                {
                    language = value;
                    OnObjectChanged();
                    // Raising the count to 4 also writes the comment, even if it is empty, because
                    // elements are positional.
                    elementCount = Math.Max(elementCount, 4);
                }
            }
         }

		public MappingUpdateOptions AppendOccurrence
		{
			get { return appendOccurrence; }
			set
			{
				if (value != appendOccurrence)
				{
					appendOccurrence = value;
					OnObjectChanged();
					// A count of 5 writes all five elements, including an empty comment and
					// language 0.
					elementCount = Math.Max(elementCount, 5);
				}
			}
		}

        public override void Validate()
        {}


        public object Clone()
        {
            // The copy has the same field values, including the element count, so it writes the
            // same elements as the original.
            var clone = (ImportPairInfo)this.MemberwiseClone();

            return clone;
        }
	}

    /// <summary>
    /// Strongly typed list of ImportPairInfo objects
    /// </summary>
    public class ImportPairInfoList : List<ImportPairInfo>       
    {
        #region Methods

        /// <summary>
        /// Get the destination tag for a given source tag
        /// Returns null if the source tag is not found
        /// </summary>
        public String GetMappedTag (string source)
        {
            // try find the explicit mapping (with explicit source tag)
            var pair = Find (delegate (ImportPairInfo s) { return s.Source == source; });

            // try find the wildcard mapping (with ** as source tag)
            if (pair == null)
                pair = Find (delegate (ImportPairInfo s) { return s.Source == "**"; });

            // Exact matches win over the "**" wildcard, and the first match in list order is used.
            // A "**" destination returns the input unchanged: with only ("**", "**"), "245" maps
            // to "245". With no exact and no wildcard entry, the result is null.
            if (pair != null)
            {
                if (pair.Destination != "**")
                    // return a new destination
                    return pair.Destination;
                else
                    // return the input as the destination
                    return source;
            }
            else
                // no mapping possible
                return null;
        }

        #endregion
    }
}
