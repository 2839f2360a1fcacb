/*
 * Factory that picks a document reader from the database's data source type. Only SQL Server
 * storage is supported; any other type throws an exception naming that type and the database's
 * base name.
 */
using Pelnemex.Database.MsSqlServer;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    public class PelnemexXDocumentReader
    {
        public static IPelnemexXDocumentReader Create(IPelnemexDatabaseInfo databaseInfo)
        {
            switch (databaseInfo.DataSourceType)
            {
                case Pelnemex.Constants.DataSourceType.SqlServerStorage:
                    return new MSxDocumentReader(databaseInfo);

                default:
                    throw new PelnemexDatabaseStorageTypeException(databaseInfo.DataSourceType, ((ISimpleDatabaseInfo)databaseInfo).BaseName);
            }
        }
    }
}
