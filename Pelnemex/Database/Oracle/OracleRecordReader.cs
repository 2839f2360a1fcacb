/*
 * Reads stored records from one table over an Oracle connection inherited from the base class,
 * which must be opened before any select. A caller runs one of the select methods, which creates a
 * fresh command and keeps its open data reader in shared fields. GetRecord is then called
 * repeatedly, turning one row's data column into a record each time, until it returns null.
 * EndRead closes that reader and disposes the command, and Close shuts the connection itself.
 */
using System; 
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Query;

namespace Pelnemex.Database.Oracle
{
    internal class OracleRecordReader : OracleBase, IPelnemexRecordReader
    {
        #region Private fields
        
        /// <summary>
        /// BaseName names the table that every query reads, and CurrentDatasetInfo, when set,
        /// bounds the priref range of SelectAllRecords.
        /// </summary>
        private readonly IPelnemexDatabaseInfo databaseInfo;
        /// <summary>
        /// Command and reader hold the current selection between a select call, the GetRecord calls
        /// and EndRead.
        /// </summary>
        private IDbCommand command;
        private IDataReader reader;
        #endregion

        #region Construction

        internal OracleRecordReader(IPelnemexDatabaseInfo databaseInfo)
        {
            this.databaseInfo = databaseInfo;
        }
        #endregion 

        #region IPelnemexRecordReader Members
        /// <summary>
        /// Gets or sets DatabaseEngine
        /// </summary>
        /// <value>DatabaseEngine.</value>
        public IDatabaseEngine DatabaseEngine { get; set; }

        /// <summary>
        /// Selects all records.
        /// </summary>
        public void SelectAllRecords()
        {
            command = connection.CreateCommand();
            command.CommandTimeout = TimeOut;
            // Without dataset info, every row with a priref above zero is selected; with it, both
            // bounds are inclusive, so limits 100 and 199 select prirefs 100 through 199.
            string dataSet = Name(databaseInfo.BaseName) + "." + Name("priref") + " > " + 0;
            if (databaseInfo.CurrentDatasetInfo != null)
            {
                dataSet = Name("priref")
                          + " >= "
                          + databaseInfo.CurrentDatasetInfo.LowerLimit
                          + " and "
                          + Name("priref")
                          + " <= "
                          + databaseInfo.CurrentDatasetInfo.UpperLimit;
            }
            command.CommandText = 
                "select " + Name(DataParameter) + 
                " from " + Name(databaseInfo.BaseName) + 
                " where " + dataSet;
            // The reader is left open on purpose so that GetRecord can step through it; EndRead
            // must close it.
            reader = command.ExecuteReader();
        }

        /// <summary>
        /// Selects the record.
        /// </summary>
        /// <param name="priref">The priref.</param>
        public void SelectRecord(int priref)
        {
            command = connection.CreateCommand();
            command.CommandTimeout = TimeOut;
            command.CommandText = 
                "select " + Name(DataParameter) + 
                " from " + Name(databaseInfo.BaseName) + 
                " where " + Name("priref") + " = " + priref;
            reader = command.ExecuteReader();
        }

        /// <summary>
        /// Selects the records between low and high priref.
        /// </summary>
        /// <param name="lowerPriref">The lower priref.</param>
        /// <param name="upperPriref">The upper priref.</param>
        public void SelectRecords(int lowerPriref, int upperPriref)
        {
            command = connection.CreateCommand();
            command.CommandTimeout = TimeOut;
            command.CommandText =
                "select " + Name(DataParameter) +
                " from " + Name(databaseInfo.BaseName) +
                " where " + Name("priref") + " >= " + lowerPriref + " and " + Name("priref") + " <= " + upperPriref;
            reader = command.ExecuteReader();
        }

        /// <summary>
        /// Gets the number of records.
        /// </summary>
        /// <returns>The number of records between the lower and upper priref.</returns>
        public int CountRecords(int lowerPriref, int upperPriref)
        {
            // The count command is stored in the shared command field and disposed when the using
            // block ends.
            using (command = connection.CreateCommand())
            {
                command.CommandTimeout = TimeOut;
                command.CommandText = 
                    "select " + Sql.Count("*") +
                    " from " + Name(databaseInfo.BaseName) + 
                    " where " + Name("priref") + " >= " + lowerPriref + " and " + Name("priref") + " <= " + upperPriref;
                using (var countReader = command.ExecuteReader())
                {
                    // An empty result gives 0, and Convert.ToInt32 accepts whichever numeric type
                    // the provider returns for the count.
                    return countReader.Read() ? Convert.ToInt32(countReader[0]) : 0;
                }
            }
        }

        /// <summary>
        /// Closes the selection and releases any acquired resources
        /// </summary>
        public void Close()
        {
            // Only the connection is closed here; the reader and command of a selection are
            // released by EndRead.
            connection.Close();

        }

        /// <summary>
        /// Gets the record.
        /// </summary>
        /// <param name="defaultLanguage">The default language.</param>
        public IPelnemexRecord GetRecord(
            string defaultLanguage = null,
            RecordProcessingOptions processingOptions = RecordProcessingOptions.None)
        {
            // Each call advances the open reader one row, so a select method must have run first;
            // null marks the end of the selection.
            if (!reader.Read())
            {
                return null;
            }
            // The first column holds the record data; a value that is not a string reaches the
            // record as null through the as cast.
            return new Record.PelnemexRecord(this.DatabaseEngine, databaseInfo, reader[0]as string, processingOptions, defaultLanguage);
        }

        /// <summary>
        /// Ends the read. 
        /// </summary>
        public void EndRead()
        {
            reader.Close();
            command.Dispose();
        }
        #endregion 

    }
}
