using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    /// <summary>
    /// The tag that holds a field's data in one language (one entry a language, in language order).
    /// </summary>
    [Serializable]
    [DataContract]
    public class LanguageTagInfo : PelnemexBaseObject, ILanguageTagInfo
    {
        string tag = string.Empty;

        /// <summary>
        /// Get/set the tag.
        /// </summary>
        [DataMember]
        public string Tag
        {
            get { return tag; }
            set
            {
                // Assigning the same tag raises no change event.
                if (tag != value)
                {
                    tag = value;
                    OnObjectChanged(this);
                }
            }
        }

        public override string GetDescription(LanguageType language)
        {
            return tag;
        }

        /// <summary>
        /// Read object from file.
        /// </summary>
        /// <param name="binaryReader">Input stream</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // With a count of 0 the tag keeps its prior value, which is empty on a new object.
            if (elementCount > 0)
            {
                tag = StringReader(binaryReader, characterSet);
            }
        }

        /// <summary>
        /// Write object to file.
        /// </summary>
        /// <param name="binaryWriter">Output stream</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            binaryWriter.Write((Int16)ObjectType.LanguageFieldTag);
            // The count is always written as 1 and the tag is always written, whatever
            // elementCount holds. A tag read with a count of 0 is still written back.
            binaryWriter.Write((Int16)1);
            StringWriter(binaryWriter, characterSet, tag);
        }
    }
}
