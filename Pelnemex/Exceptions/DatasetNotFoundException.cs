/*
 * Reports a dataset name missing from a database, keeping the whole database info object rather
 * than only its name.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class DatasetNotFoundException : Exception
    {
        /// <summary>
        /// databaseInfo must be non-null, because its BaseName is read while the message is built.
        /// </summary>
        public DatasetNotFoundException(string datasetName, IPelnemexDatabaseInfo databaseInfo)
            : base(string.Format("Requested dataset '{0}' could not be found in database '{1}'", datasetName, databaseInfo.BaseName))
        {
            DatasetName = datasetName;
            Database = databaseInfo;
        }

        public string DatasetName { get; private set; }
        public IPelnemexDatabaseInfo Database { get; private set; }
    }
}
