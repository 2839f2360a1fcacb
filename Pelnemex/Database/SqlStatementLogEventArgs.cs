/*
 * Carries the text and parameter list of a SQL command to log handlers; only code in this assembly
 * can create it, and both values are read-only afterwards.
 */
using System;
using System.Data.SqlClient;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    public class SqlStatementLogEventArgs : EventArgs
    {
        internal SqlStatementLogEventArgs(string commandText, PelnemexSqlParameterList parameterList)
        {
            CommandText = commandText;
            ParameterList = parameterList;
        }

        public string CommandText { get; private set; }
        public PelnemexSqlParameterList ParameterList { get; private set; }
    }
}
