using System;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// LinkedFieldEventArgs
    /// </summary>
    public class LinkedFieldEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class LinkedFieldEventArgs
        /// </summary>
        /// <param name="record">IPelnemexRecord</param>
        /// <param name="fieldInfo">FieldInfo</param>
        /// <param name="occurrence">Occurrence</param>
        public LinkedFieldEventArgs(IPelnemexRecord record, FieldInfo fieldInfo, int occurrence)
        {
            // The parameter order is record, fieldInfo, occurrence, which differs from the
            // assignment order here. The values are stored unchecked and are read-only afterwards.
            FieldInfo = fieldInfo;
            Record = record;
            Occurrence = occurrence;
        }

        /// <summary>
        /// FieldInfo
        /// </summary>
        public FieldInfo FieldInfo { get; private set; }

        /// <summary>
        /// Record
        /// </summary>
        public IPelnemexRecord Record { get; private set; }

        /// <summary>
        /// Occurrence
        /// </summary>
        public int Occurrence { get; private set; }
    }
}
