using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    /// <summary>
    /// A pair of tags of a linked field: the tag in the linked database (source) and the tag in this database (destination).
    /// Used for merged fields, write-back fields and merged lists.
    /// </summary>
    /// <remarks>
    /// Binary layout (after the type code the owner chooses and the element count, both Int16):
    /// Source (string), Destination (string); element i is present when the element count is greater than i.
    /// </remarks>
    [Serializable]
    [DataContract]
    public class MergeInfo : PelnemexBaseObject, IMergeInfo, INotifyPropertyChanged, ICloneable
    {
        string source = string.Empty;
        string destination = string.Empty;

        /// <summary>
        /// Initializes a new, empty tag pair.
        /// </summary>
        public MergeInfo()
        {
            // A new pair counts both elements, so both strings are written even when empty.
            elementCount = 2;
        }

        /// <summary>
        /// Occurs when the source or the destination changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get/set the tag in the linked database.
        /// </summary>
        [DataMember]
        public string Source
        {
            get { return source; }
            set
            {
                // An equal value raises no event and leaves the count as it is.
                if (source != value)
                {
                    source = value;
                    // The count only grows and is raised before the events fire, so handlers see
                    // the count that will be written.
                    elementCount = Math.Max(elementCount, 1);
                    OnPropertyChanged("Source");
                }
            }
        }

        /// <summary>
        /// Get/set the tag in this database.
        /// </summary>
        [DataMember]
        public string Destination
        {
            get { return destination; }
            set
            {
                if (destination != value)
                {
                    destination = value;
                    elementCount = Math.Max(elementCount, 2);
                    OnPropertyChanged("Destination");
                }
            }
        }

        /// <summary>
        /// Returns the pair as "source, destination".
        /// </summary>
        /// <param name="language">Not used</param>
        public override string GetDescription(LanguageType language)
        {
            return source + ", " + destination;
        }

        /// <summary>
        /// Read the tags from file (as many as the element count says).
        /// </summary>
        /// <param name="binaryReader">Input stream</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Elements at or past the count keep their prior values. A count of 1 leaves the
            // destination as it was.
            if (elementCount > 0)
            {
                source = StringReader(binaryReader, characterSet);
            }
            if (elementCount > 1)
            {
                destination = StringReader(binaryReader, characterSet);
            }
        }

        /// <summary>
        /// Write the pair to file as a merge tag (<see cref="ObjectType.MergeTag"/>).
        /// </summary>
        /// <param name="binaryWriter">Output stream</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // Without a type code, the pair is written as a merge tag.
            Writer(binaryWriter, characterSet, ObjectType.MergeTag);
        }

        /// <summary>
        /// Write the pair to file under the given type code (merge tag, write-back tag or merge list tag).
        /// </summary>
        /// <param name="binaryWriter">Output stream</param>
        /// <param name="characterSet">Character set specification</param>
        /// <param name="objectType">The type code the list the pair belongs to is written with</param>
        public void Writer(BinaryWriter binaryWriter, CharacterSet characterSet, ObjectType objectType)
        {
            // The caller chooses the type code. The layout after it is the same for merge,
            // write-back and merge list tags, so Reader does not depend on it.
            binaryWriter.Write((Int16)objectType);
            binaryWriter.Write((Int16)elementCount);
            if (elementCount > 0)
            {
                StringWriter(binaryWriter, characterSet, source);
            }
            if (elementCount > 1)
            {
                StringWriter(binaryWriter, characterSet, destination);
            }
        }

        /// <summary>
        /// Returns a copy of the pair without event handlers.
        /// </summary>
        public object Clone()
        {
            var mergeInfo = (MergeInfo)MemberwiseClone();
            // MemberwiseClone copies the delegate field. Without clearing it, the copy would
            // notify the original's subscribers.
            mergeInfo.PropertyChanged = null;
            mergeInfo.ResetHandlers();
            return mergeInfo;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged fires before ObjectChanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ObjectChanged?.Invoke(this);
        }
    }
}
