/*
 * Reports a database storage type the engine does not support. Both constructors share one static
 * message builder, so the text is the same whether it is built from a database info object or from
 * explicit values.
 */
using System;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class PelnemexDatabaseStorageTypeException : Exception
    {
        /// <summary>
        /// databaseInfo must be non-null; its DataSourceType and BaseName are read before the base
        /// constructor runs.
        /// </summary>
        public PelnemexDatabaseStorageTypeException(IPelnemexDatabaseInfo databaseInfo)
            : base(ExceptionMessage(databaseInfo.DataSourceType, databaseInfo.BaseName))
        { }

        public PelnemexDatabaseStorageTypeException(DataSourceType dataSourceType, string databaseName)
            : base(ExceptionMessage(dataSourceType, databaseName))
        { }

        /// <summary>
        /// Static, because it is called within the base constructor call; the enum value is
        /// formatted by its name, or by its number when no name matches.
        /// </summary>
        private static string ExceptionMessage(DataSourceType dataSourceType, string databaseName)
        {
            return
                string.Format(
                    "Database engine does not support this type of storage ({0}) for database '{1}'.",
                    dataSourceType,
                    databaseName);
        }
    }
}
