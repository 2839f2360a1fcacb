#region Using directives

using System;
using System.Data;
using System.Data.SqlClient;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Record;

#endregion

namespace Pelnemex.Database.MsSqlServer
{
	/// <summary>
	/// Implementation of <see cref="IPelnemexRecordReader"/> for <b>MS SQL Server</b>.
	/// </summary>
	/// <remarks><b>Note:</b> The difference between <i>IPelnemexRecordReader</i> and <see cref="IPelnemexXDocumentReader"/> is that this interface 
	/// instatiates the data as <see cref="IPelnemexRecord">Pelnemex Records</see>.
	/// This interface is typically used when carrying out record processing using <b>Pelnemex Scripting Language</b>.</remarks>
	internal class MSRecordReader : MSBase, IPelnemexRecordReader
	{
		/// <summary>
		/// Each Select call replaces the command and the reader. EndRead closes only the current
		/// pair, so call EndRead before selecting again.
		/// </summary>
		private IDbCommand command;
		private IDataReader reader;
		private readonly IPelnemexDatabaseInfo databaseInfo;

		/// <summary>
		/// Gets or sets the database engine <see cref="DatabaseEngine">Database Engine</see> used in this instance of <b>Pelnemex Express</b>.
		/// </summary>
		public IDatabaseEngine DatabaseEngine { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MSRecordReader"/> class.
		/// </summary>
		/// <param name="databaseInfo">The database info for the database which data to be read.</param>
		internal MSRecordReader(IPelnemexDatabaseInfo databaseInfo)
		{
			this.databaseInfo = databaseInfo;
		}

		/// <summary>
		/// Selects all records from the database.
		/// </summary>
		public void SelectAllRecords()
		{
			command = connection.CreateCommand();
			command.CommandTimeout = TimeOut;

			// With no dataset, rows with a priref of zero or below are skipped. With a dataset,
			// both limits are inclusive: LowerLimit 1000 and UpperLimit 1999 give "priref >= 1000
			// and priref <= 1999".
			string where = Name(databaseInfo.BaseName) + "." + Name(Constants.Tables.DataTable.PrirefColumn) + " > " + 0;
			if (databaseInfo.CurrentDatasetInfo != null)
			{
				where = Name(Constants.Tables.DataTable.PrirefColumn) +
						" >= " + databaseInfo.CurrentDatasetInfo.LowerLimit + " and " + Name(Constants.Tables.DataTable.PrirefColumn) +
						" <= " + databaseInfo.CurrentDatasetInfo.UpperLimit;
			}
			// NOLOCK makes the scan read without taking shared locks. It can return uncommitted
			// rows, and only this method uses it.
			command.CommandText = "select " + Name(DataParameter) +
			                      " from " + Name(databaseInfo.BaseName) + " with (NOLOCK) " +
			                      " where " + where;
			reader = command.ExecuteReader();
		}

		/// <summary>
		/// Selects the record with the specified priref from the database.
		/// </summary>
		/// <param name="priref">The priref for the record to select.</param>
		public void SelectRecord(int priref)
		{
			command = connection.CreateCommand();
			command.CommandTimeout = TimeOut;
			command.CommandText = "select " + Name(DataParameter) +
								  " from " + Name(databaseInfo.BaseName) +
								  " where " + Name(Constants.Tables.DataTable.PrirefColumn) + " = " + Param(Pelnemex.Database.DatabaseEngineBase.PrirefParameter);
			// The priref is passed as a parameter instead of being built into the SQL text.
			command.Parameters.Add(new SqlParameter(Pelnemex.Database.DatabaseEngineBase.PrirefParameter, priref));
			reader = command.ExecuteReader();
		}

		/// <summary>
		/// Selects the records from the database within the specifed range.
		/// </summary>
		/// <param name="lowerPriref">The lower priref for the range.</param>
		/// <param name="upperPriref">The upper priref for the range.</param>
		public void SelectRecords(int lowerPriref, int upperPriref)
		{
			command = connection.CreateCommand();
			command.CommandTimeout = TimeOut;
			// Both bounds are inclusive. A lower bound above the upper bound selects no rows.
			command.CommandText = "select " + Name(DataParameter) +
								  " from " + Name(databaseInfo.BaseName) +
								  " where " + Name(Constants.Tables.DataTable.PrirefColumn) + " >= " + Param(Pelnemex.Database.DatabaseEngineBase.LowerPrirefParameter) +
								  " and " + Name(Constants.Tables.DataTable.PrirefColumn) + " <= " + Param(Pelnemex.Database.DatabaseEngineBase.UpperPrirefParameter);
            command.Parameters.Add(new SqlParameter(Pelnemex.Database.DatabaseEngineBase.LowerPrirefParameter, lowerPriref));
            command.Parameters.Add(new SqlParameter(Pelnemex.Database.DatabaseEngineBase.UpperPrirefParameter, upperPriref));
			reader = command.ExecuteReader();
		}

		/// <summary>
		/// Counts the number of records within the specifed range of records in the database.
		/// </summary>
		/// <param name="lowerPriref">The lower priref for the range.</param>
		/// <param name="upperPriref">The upper priref for the range.</param>
		/// <returns>The number of records within the given range.</returns>
		public int CountRecords(int lowerPriref, int upperPriref)
		{
			command = connection.CreateCommand();
			command.CommandTimeout = TimeOut;
			command.CommandText = "select " + Sql.Count("*") +
		                          " from " + Name(databaseInfo.BaseName) +
		                          " where " + Name(Constants.Tables.DataTable.PrirefColumn) + " >= " + Param(Pelnemex.Database.DatabaseEngineBase.LowerPrirefParameter) +
		                          " and " + Name(Constants.Tables.DataTable.PrirefColumn) + " <= " + Param(Pelnemex.Database.DatabaseEngineBase.UpperPrirefParameter);
            command.Parameters.Add(new SqlParameter(Pelnemex.Database.DatabaseEngineBase.LowerPrirefParameter, lowerPriref));
            command.Parameters.Add(new SqlParameter(Pelnemex.Database.DatabaseEngineBase.UpperPrirefParameter, upperPriref));
			// The reader stays open after the count is read, so EndRead must still be called.
			reader = command.ExecuteReader();
		    if (reader.Read())
		    {
                object count  = reader[0];
		        if (count != null)
		        {
		            // The cast expects the first column to hold a boxed int.
		            return (int)count;
		        }
		        return 0;
		    }
		    return 0;
		}

		/// <summary>
		/// Gets a complete single record.
		/// </summary>
		/// <param name="defaultLanguage">Will try to load content using this language as a filter. Can be left empty See <see cref="ApplicationConstants.Constants.Language_Any">Constants.Language_Any</see>.</param>
		/// <param name="processingOptions"><see cref="RecordProcessingOptions">Processing options</see>  when building the record.</param>
		/// <returns>The record.</returns>
		/// <remarks>Returns <c>null</c> if no more records exists.</remarks>
		public IPelnemexRecord GetRecord(string defaultLanguage = null, RecordProcessingOptions processingOptions = default(RecordProcessingOptions))
		{
			// A Select call must come first, or reader is null. Returns null once the rows run
			// out, so callers read until null.
			if (reader.Read())
			{
				// A column that is not a string, such as DBNull, is passed on as null.
				return new PelnemexRecord(DatabaseEngine, databaseInfo, reader[0] as string, processingOptions, defaultLanguage);
			}
			return null;
		}

		/// <summary>
		/// Ends the reading and releases the associated resources.
		/// </summary>
		public void EndRead()
		{
			// The reader is closed before the command is disposed. Without MARS, a SqlClient
			// connection allows only one open reader.
			reader.Close();
			command.Dispose();
		}

		/// <summary>
		/// Closes the database connection.
		/// </summary>
		public void Close()
		{
			// This closes the connection held by MSBase, not just this reader.
			base.connection.Close();
		}
	}
}
