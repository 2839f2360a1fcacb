using System;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using Pelnemex.Translations;

namespace Pelnemex.Dialog.RecordEditor.Exceptions
{
    /// <summary>
    /// TransformException
    /// </summary>
    [Serializable]
    public class TransformException : Exception
    {
        /// <summary>
        /// Constructor of class TransformException
        /// </summary>
        /// <param name="fieldType">Field Typ</param>
        /// <param name="field">Field Name</param>
        /// <param name="occurrence">Field Occurence</param>
        /// <param name="data">Field Data</param>
        public TransformException(FieldTypeEnum fieldType, string field, int occurrence, string data)
        {
            // The values are kept as given and no message is passed to the base class, so Message
            // stays the default text.
            FieldType = fieldType;
            Field = field;
            Occurrence = occurrence;
            // This Data hides Exception.Data, which is still what code holding the object as an
            // Exception sees.
            Data = data;
        }

        /// <summary>
        /// Field Type
        /// </summary>
        public FieldTypeEnum FieldType { get; private set; }

        /// <summary>
        /// Field Data
        /// </summary>
        public string Data { get; private set; }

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
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The field type is stored by its enum name as a string; the other keys are the same
            // as those DuplicateValueException uses.
            info.AddValue("FieldType", FieldType.ToString());
            info.AddValue("FieldData", Data);
            info.AddValue("Field", Field);
            info.AddValue("Occurrence", Occurrence);
        }
    }
}
