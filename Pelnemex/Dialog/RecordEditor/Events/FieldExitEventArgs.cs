using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// FiledExitEventArgs
    /// </summary>
    public class FieldExitEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class FieldExitEventArgs
        /// </summary>
        /// <param name="tag">Tag</param>
        /// <param name="occurrence">Occurrence</param>
        /// <param name="data">Field Data</param>
        /// <param name="inputPossible">Input Possible</param>
        /// <param name="repeatable">Repeatable</param>
        public FieldExitEventArgs(string tag, int occurrence, string data, bool inputPossible, bool repeatable)
        {
            // Cancel starts false and is the only settable property, so a handler can only veto
            // leaving the field, not change its data. Callers should note that data comes third in
            // the parameter list, before inputPossible and repeatable.
            Cancel = false;
            Tag = tag;
            Occurrence = occurrence;
            InputPossible = inputPossible;
            Repeatable = repeatable;
            Data = data;
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Tag
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Occurence
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Input Possible
        /// </summary>
        public bool InputPossible { get; private set; }

        /// <summary>
        /// Repeatable
        /// </summary>
        public bool Repeatable { get; private set; }

        /// <summary>
        /// Field Data
        /// </summary>
        public string Data { get; private set; }
    }
}
