using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {
    /// <summary>
    /// Simple serializable <see cref="RecordTypeInfo"/> class.
    /// Contains a list of HashTags that identify fields that are used within a record
    /// </summary>
    [DataContract]
    public class RecordTypeInfo : PelnemexObject, IRecordTypeInfo {
        #region Properties

        [DataMember]
        public string Name {
            get {
                // Name is slot 0 of the text list, the International text. Writer skips this slot
                // when it writes translations.
                return pelnemexObjectTextList[0].Text;
            }
            set {
                pelnemexObjectTextList[0].Text = value;
            }
        }
        [DataMember]
        public HashSet<string> Tags { get; private set; }

        #endregion Properties
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordTypeInfo"/> class.
        /// </summary>
        public RecordTypeInfo() {
            Tags = new HashSet<string>();
        }
        #endregion Constructors
        #region Methods
        /// <summary>
        /// Add a hashtag to the collection
        /// </summary>
        /// <param name="tag">Tag to add</param>
        public void AddTag(string tag) {
            if (!Tags.Contains(tag)) {
                Tags.Add(tag);
            }
        }
        /// <summary>
        /// Remove a hashtag from the collection
        /// </summary>
        /// <param name="tag">Tag to remove</param>
        public void RemoveTag(string tag) {
            if (Tags.Contains(tag)) {
                Tags.Remove(tag);
            }
        }

        /// <summary>
        /// Read all values from file.
        /// </summary>
        /// <param name="binaryReader">Binary Reader instance</param>
        /// <param name="characterSet">The character set of the metadataset</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet) {
            // The type/count header that Writer emits is not read here. The order must match
            // Writer: name, tag count and tags, then text count and texts.
            Name = StringReader(binaryReader, characterSet);

            // Get all these hash tags
            short tags = binaryReader.ReadInt16();
            // A zero or negative count reads no tags. Duplicate tags in the file are stored once.
            for (int i = 0; i < tags; i++) {
                string tag = StringReader(binaryReader, characterSet);
                if (!Tags.Contains(tag)) {
                    Tags.Add(tag);
                }
            }

            short count = binaryReader.ReadInt16();
            // The stored count includes slot 0, which Name already filled, so reading starts at 1.
            // For example, a count of 3 reads two strings into slots 1 and 2. Each index is cast
            // to a LanguageType.
            for (int i = 1; i < count; i++) {
                string languageText = StringReader(binaryReader, characterSet);
                pelnemexObjectTextList[i] = new LanguageText((LanguageType)i, languageText);
            }
        }

        /// <summary>
        /// No need to implement this.
        /// </summary>
        public override void Validate() {
        }

        /// <summary>
        /// Write all values to file.
        /// </summary>
        /// <param name="binaryWriter">Binary Writer instance</param>
        /// <param name="characterSet">The character set of the metadataset</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet) {
            binaryWriter.Write((short)ObjectType.RecordType);
            // The count goes into the header, but every field below is written whatever its value.
            binaryWriter.Write((short)elementCount);
            StringWriter(binaryWriter, characterSet, Name);

            // Write to file
            binaryWriter.Write((short)Tags.Count);
            // HashSet order is unspecified, so tags may come out in a different order on each
            // write. The tag count must fit in a short, because it is written as 16 bits.
            foreach (string tag in Tags) {
                StringWriter(binaryWriter, characterSet, tag);
            }

            // Write to file all translations, starting from Local (skipping International which is within Name member)
            binaryWriter.Write((short)pelnemexObjectTextList.Count);
            // The written count includes slot 0 while only slots 1 and up are written, which
            // matches the reader's loop.
            for (int i = 1; i < pelnemexObjectTextList.Count; i++) {
                StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].ToString());
            }

        }
        #endregion Methods
    }
}
