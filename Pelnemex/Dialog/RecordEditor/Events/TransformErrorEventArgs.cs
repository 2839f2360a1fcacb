using System;
using Pelnemex.Constants;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// TransformErrorEventArgs
    /// </summary>
    public class TransformErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class TransformErrorEventArgs
        /// </summary>
        /// <param name="fieldType">Field Typ</param>
        /// <param name="field">Field Name</param>
        /// <param name="occurrence">Field Occurence</param>
        /// <param name="data">Field Data</param>
        public TransformErrorEventArgs(FieldTypeEnum fieldType, string field, int occurrence, string data)
        {
            // This is shaped like ScreenValidationErrorEventArgs but carries the field type
            // instead of a validation type. There is no Cancel flag, and all values are read-only.
            FieldType = fieldType;
            Data = data;
            Field = field;
            Occurrence = occurrence;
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
    }
}
