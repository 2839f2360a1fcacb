/*
 * Builds the record reader that fits a database's storage type: SQL Server and Oracle each get
 * their own reader, and any other type is rejected.
 */
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;

namespace Pelnemex.Database
{
    public class PelnemexRecordReader
    {
        public static IPelnemexRecordReader Create(IPelnemexDatabaseInfo databaseInfo)
        {
            switch (databaseInfo.DataSourceType)
            {
                case DataSourceType.SqlServerStorage:
                    return new MsSqlServer.MSRecordReader(databaseInfo);
                case DataSourceType.OracleStorage:
                    return new Oracle.OracleRecordReader(databaseInfo);

            }
            // Reached only when no case above returned; the exception names the storage type and
            // the database.
            throw new PelnemexDatabaseStorageTypeException(databaseInfo.DataSourceType, databaseInfo.BaseName);
        }
    }
}
