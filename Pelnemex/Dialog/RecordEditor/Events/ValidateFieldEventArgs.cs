using System.ComponentModel;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// ValidateFieldEventArgs
    /// </summary>
    public class ValidateFieldEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Constructor of class ValidateFieldEventArgs
        /// </summary>
        /// <param name="database">Database name</param>
        /// <param name="fieldInfo">FieldInfo</param>
        /// <param name="occurrence">Occurrence</param>
        /// <param name="data">Field Data</param>
        /// <param name="recordNumber">Record Number</param>
        public ValidateFieldEventArgs(string database, FieldInfo fieldInfo, int occurrence, string data,int recordNumber)
        {
            // Database is a name string here, not an info object. recordNumber comes last in the
            // parameter list, after data.
            Database = database;
            FieldInfo = fieldInfo;
            Occurrence = occurrence;
            Data = data;
            RecordNumber = recordNumber;
            // Cancel is inherited from CancelEventArgs. It is set false here, so the field passes
            // unless a handler sets it to true.
            Cancel = false;
        }

        /// <summary>
        /// Field Database Name
        /// </summary>
        public string Database { get; private set; }

        /// <summary>
        /// Field Fieldinfo
        /// </summary>
        public FieldInfo FieldInfo { get; private set; }

        /// <summary>
        /// Field Occurence
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Field Data
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// Record number
        /// </summary>
        public int RecordNumber { get; private set; }

    }
}
