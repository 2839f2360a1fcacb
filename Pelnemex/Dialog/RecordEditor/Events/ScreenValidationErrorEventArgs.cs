using System;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// ScreenValidationErrorEventArgs
    /// </summary>
    public class ScreenValidationErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class ScreenValidationErrorEventArgs
        /// </summary>
        /// <param name="errorType">Error Type</param>
        /// <param name="field">Field Name</param>
        /// <param name="occurrence">Field Occurence</param>
        /// <param name="data">Field Data</param>
        public ScreenValidationErrorEventArgs(ScreenValidationType errorType, string field, int occurrence, string data)
        {
            // The parameters are errorType, field, occurrence, data, and the assignment order here
            // does not matter. These args have no Cancel flag, so handlers receive the error but
            // cannot veto anything through them.
            ErrorType = errorType;
            Data = data;
            Field = field;
            Occurrence = occurrence;
        }

        /// <summary>
        /// Error Type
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
    }
}
