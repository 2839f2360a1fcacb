using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// Class DuplicateKeyEventArgs
    /// </summary>
    public class DuplicateKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="field"></param>
        /// <param name="occurrence"></param>
        /// <param name="data"></param>
        public DuplicateKeyEventArgs(string field, int occurrence, string data)
        {
             // Values are stored as given, without checks. All three properties are read-only
             // after construction, so handlers cannot alter the reported field or data.
             Field = field;
             Occurrence = occurrence;
             Data = data;
        }

        /// <summary>
        /// Field
        /// </summary>
        public string Field { get; private set; }

        /// <summary>
        /// Occurrence
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Data
        /// </summary>
        public string Data { get; private set; }
    }
}
