using System;
using System.Runtime.Serialization;
using Pelnemex.Setup.Constants;
using Pelnemex.Translations;

namespace Pelnemex.Dialog.RecordEditor.Exceptions
{
    /// <summary>
    /// ValidationException
    /// </summary>
    [Serializable]
    public class ValidationException : Exception
    {
        /// <summary>
        /// Constructor of class ValidationException
        /// </summary>
        /// <param name="errorType">Error Type</param>
        /// <param name="field">Field Name</param>
        /// <param name="occurrence">Field Occurence</param>
        /// <param name="data">Field Data</param>
        public ValidationException(ScreenValidationType errorType, string field, int occurrence, string data)
        {
            // The values are kept as given and no message is passed to the base class, so Message
            // stays the default text.
            ErrorType = errorType;
            Field = field;
            Occurrence = occurrence;
            // This Data hides Exception.Data, which is still what code holding the object as an
            // Exception sees.
            Data = data;
        }

        /// <summary>
        /// Type of Validation Error
        /// </summary>
        public ScreenValidationType ErrorType { get; private set; }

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
            // The error type is stored by its enum name as a string; the other keys are the same
            // as those DuplicateValueException uses.
            info.AddValue("ErrorType", ErrorType.ToString());
            info.AddValue("FieldData", Data);
            info.AddValue("Field", Field);
            info.AddValue("Occurrence", Occurrence);
        }
    }
}
