using System.ComponentModel;
using Pelnemex.Interfaces;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// SaveRecordEventArgs
    /// </summary>
    public class SaveRecordEventArgs : CancelEventArgs
    {
 
        /// <summary>
        /// Constructor of class SaveRecord EventArgs
        /// </summary>
        /// <param name="databaseInfo">Database informatoiion</param>
        /// <param name="databaseName">Database Name</param>
        /// <param name="record">Record</param>
        public SaveRecordEventArgs(IPelnemexDatabaseInfo databaseInfo, string databaseName, IPelnemexRecord record)
        {
            // Cancel comes from CancelEventArgs and starts false. The database info, name and
            // record are fixed here, so handlers cannot swap the record being saved.
            DatabaseInfo = databaseInfo;
            DatabaseName = databaseName;
            this.Record = record;
        }

        /// <summary>
        /// DatabaseInfo
        /// </summary>
        public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }

        /// <summary>
        /// Database Name
        /// </summary>
        public string DatabaseName { get; private set; }

        /// <summary>
        /// Record
        /// </summary>
        public IPelnemexRecord Record { get; private set; }
    }
}
