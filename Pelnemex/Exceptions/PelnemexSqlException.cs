/*
 * Wraps a SqlException, reusing its message and keeping it as the inner exception, along with the
 * SQL text that failed.
 */
using System;
using System.Data.SqlClient;

namespace Pelnemex.Exceptions
{
    public class PelnemexSqlException : Exception
    {
        public PelnemexSqlException(string sqlStatement, SqlException sqlException)
            : base(sqlException.Message, sqlException)
        {
            SqlStatement = sqlStatement;
        }

        public string SqlStatement { get; private set; }
    }
}
