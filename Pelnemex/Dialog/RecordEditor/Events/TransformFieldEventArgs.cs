using System;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// TransformFieldEventArgs
    /// </summary>
    public class TransformFieldEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class TransformField EventArgs
        /// </summary>
        /// <param name="fieldInfo">FieldInfo</param>
        /// <param name="occurrence">Occurrence</param>
        /// <param name="data">Field Data</param>
        public TransformFieldEventArgs(FieldInfo fieldInfo, int occurrence, string data)
        {
            // All three values are read-only, so a handler cannot replace Data through these args.
            // The values are stored unchecked.
            FieldInfo = fieldInfo;
            Occurrence = occurrence;
            Data = data;
        }

        /// <summary>
        /// FieldInfo
        /// </summary>
        public FieldInfo FieldInfo { get; private set; }

        /// <summary>
        /// Occurrence
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Field Data
        /// </summary>
        public string Data { get; private set; }
    }
}
