using System;
using System.Runtime.Serialization;

namespace Pelnemex.Dialog.RecordEditor.Exceptions
{
    /// <summary>
    /// DuplicateValueException: a field's value is already taken by another record.
    /// </summary>
    [Serializable]
    public class DuplicateValueException : Exception
    {
        /// <summary>
        /// Constructor of class DuplicateValueException
        /// </summary>
        /// <param name="field">Field Name</param>
        /// <param name="occurrence">Field Occurence</param>
        /// <param name="data">Field Data</param>
        public DuplicateValueException(string field, int occurrence, string data)
        {
            // The values are kept as given and no message is passed to the base class, so Message
            // stays the default text; callers read Field, Occurrence and Data instead.
            Field = field;
            Occurrence = occurrence;
            // This Data hides Exception.Data: code holding the object as an Exception sees the
            // base dictionary, not this string.
            Data = data;
        }

        /// <summary>
        /// Serialization constructor of class DuplicateValueException
        /// </summary>
        protected DuplicateValueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match the ones GetObjectData writes.
            Data = info.GetString("FieldData");
            Field = info.GetString("Field");
            Occurrence = info.GetInt32("Occurrence");
        }

        /// <summary>
        /// Field Data
        /// </summary>
        public new string Data { get; private set; }

        /// <summary>
        /// Field Name
        /// </summary>
        public string Field { get; private set; }

        /// <summary>
        /// Field Occurence
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Method Get Object Data
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("FieldData", Data);
            info.AddValue("Field", Field);
            info.AddValue("Occurrence", Occurrence);
        }
    }
}
