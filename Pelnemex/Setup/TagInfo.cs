/*
 * Holds one optional tag string and reads and writes it in the binary format, using the inherited
 * elementCount to decide whether the tag is present. Setting a new value forces elementCount to at
 * least 1 and raises ObjectChanged; writing a blank tag forces it to at most 0 so nothing is
 * emitted.
 */
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Pelnemex.Setup
{
	public class TagInfo : PelnemexObject, ITagInfo
    {

        private string tag;

        public TagInfo()
            : base()
        {
            elementCount = 0;
            tag = string.Empty;
        }

        [DataMember]
        public string Tag
        {
            get { return tag; }
			set
			{
				if (tag != value)
				{
					tag = value;
					// Ensure that tag is serialized
					elementCount = Math.Max(elementCount, 1);
					OnObjectChanged();
				}
			}
        }

		private void OnObjectChanged()
		{
			ObjectChanged?.Invoke(this);
		}

		#region Implementation of ICloneable
		/// <summary>
		/// The shallow copy also carries the original's event subscriptions; ResetHandlers is
		/// called on it before it is returned.
		/// </summary>
		public object Clone()
		{
			var clone = (TagInfo)MemberwiseClone();
			clone.ResetHandlers();
			return clone;
		}
		#endregion

		/// <summary>
		/// The tag is read only when elementCount is positive; otherwise it keeps its current
		/// value.
		/// </summary>
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            if (elementCount > 0)
                tag = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        public override void Validate()
        {
        }

        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
			if (string.IsNullOrWhiteSpace(tag))
				elementCount = Math.Min(elementCount, 0); // Non-existing TAG is represented by an empty active tag in the FML

			if (elementCount > 0)
            {
                binaryWriter.Write((short)76);
                binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, tag);
            }
        }
    }

}
