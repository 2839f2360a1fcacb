/*
 * Describes one sort field of a method: its tag, key type, sort order and sort-all flag. Each
 * setter raises ObjectChanged only when the value actually changes. Writer emits a
 * MethodSortSpecification record with a two-short header followed by the four fields, and
 * MethodInfo.Writer calls it for every entry in its sort list. Reader consumes the same fields in
 * the same order.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using onrType = Pelnemex.Constants.ObjectType;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    [DataContract]
    public class MethodSortInfo : PelnemexObject
    {        
        private SortKeyType sortKeyType = SortKeyType.Text;
        private string tag = string.Empty;
        private PelnemexSortOrder methodSortSequence;
        private bool sortAll;
        
        public MethodSortInfo()
        {
            // Written into the record header by Writer.
            this.elementCount = 5;
        }

        [DataMember]
        public string Tag
        {
            get
            {
                return tag;
            }

            set
            {
                if (tag != value)
                {
                    tag = value;
                    this.OnObjectChanged();
                }
            }
        }

        private void OnObjectChanged()
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this);
            }
        }

        [DataMember]
        public SortKeyType SortKeyType
        {
            get
            {
                return sortKeyType;
            }

            set
            {
                if (sortKeyType != value)
                {
                    sortKeyType = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public PelnemexSortOrder MethodSortSequence
        {
            get
            {
                return methodSortSequence;
            }

            set
            {
                if (methodSortSequence != value)
                {
                    methodSortSequence = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public bool SortAll
        {
            get
            {
                return sortAll;
            }

            set
            {
                if (sortAll != value)
                {
                    sortAll = value;
                    this.OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Order must match Writer after its header; the flag is read as an Int16, where any
        /// nonzero value means true.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {            
            tag = PelnemexFileIO.StringReader(binaryReader, characterSet);
            sortKeyType = (SortKeyType)binaryReader.ReadInt16();            
            methodSortSequence = (PelnemexSortOrder)binaryReader.ReadInt16();
            sortAll = binaryReader.ReadInt16() != 0;
        }

        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            binaryWriter.Write((short)onrType.MethodSortSpecification);
            binaryWriter.Write((short)elementCount);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, tag);
            binaryWriter.Write((short)sortKeyType);
            binaryWriter.Write((short)methodSortSequence);
            // The flag is written as a two-byte short of 1 or 0, whereas FriendlyDatabaseInfo
            // writes its flag as a four-byte int.
            binaryWriter.Write((short)(sortAll ? 1 : 0));
        }

        /// <summary>
        /// A memberwise copy is enough for these fields, since they are a string, enums and a bool.
        /// </summary>
        public object Clone()
        {
            return (MethodSortInfo)this.MemberwiseClone();
        }

        public override void Validate()
        {
        }
    }
}
