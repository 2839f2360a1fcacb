#region Using directives

using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using Pelnemex.Interfaces;

#endregion

namespace Pelnemex.Database.MsSqlServer
{
	/// <summary>
	/// Implementation of <see cref="IPelnemexXDocumentReader"/> for <b>MS SQL Server</b>.
	/// </summary>
	/// <remarks>
	/// <b>Note:</b> The difference between <i>IPelnemexXDocumentReader</i> and <see cref="IPelnemexRecordReader"/> is that this interface instatiates the data as <see cref="System.Xml.Linq.XDocument">XML Documents</see>.
	/// This interface is typically used, when using <see href="http://msdn.microsoft.com/en-us/library/bb387098.aspx">Language Integrated Query (LINQ)</see> for processing records.</remarks>
	internal class MSxDocumentReader : MSBase, IPelnemexXDocumentReader
	{
		/// <summary>
		/// Each Select call replaces the command and the reader. EndRead closes only the current
		/// pair.
		/// </summary>
		private IDbCommand command;
		private IDataReader reader;
		private readonly IPelnemexDatabaseInfo databaseInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="MSxDocumentReader"/> class.
		/// </summary>
		/// <param name="databaseInfo">The database info for the database which data to be read.</param>
		internal MSxDocumentReader(IPelnemexDatabaseInfo databaseInfo)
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
			// both limits are inclusive.
			string where = Name(databaseInfo.BaseName) + "." + Name(Constants.Tables.DataTable.PrirefColumn) + " > " + 0;
			if (databaseInfo.CurrentDatasetInfo != null)
			{
				where = Name(Constants.Tables.DataTable.PrirefColumn) +
						" >= " + databaseInfo.CurrentDatasetInfo.LowerLimit + " and " + Name(Constants.Tables.DataTable.PrirefColumn) +
						" <= " + databaseInfo.CurrentDatasetInfo.UpperLimit;
			}
			// NOLOCK makes the scan read without taking shared locks, so uncommitted rows can
			// appear.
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
			command.Parameters.Add(new SqlParameter(Pelnemex.Database.DatabaseEngineBase.PrirefParameter, priref));
			reader = command.ExecuteReader();
		}

		/// <summary>
		/// Gets a single record.
		/// </summary>
		/// <returns>The record.</returns>
        public XDocument GetRecord()
		{
			// A Select call must come first. Returns null after the last row.
			if (reader.Read())
			{
                // XDocument.Parse throws on a null value and on text that is not well-formed XML.
                return XDocument.Parse(reader[0] as string);
			}
			return null;
		}

		/// <summary>
		/// Ends the reading and releases the associated resources.
		/// </summary>
		public void EndRead()
		{
			// Close the reader before disposing the command, so the connection can run another
			// query.
			reader.Close();
			command.Dispose();
		}

		/// <summary>
		/// Closes the database connection.
		/// </summary>
		public void Close()
		{
			base.connection.Close();
		}
	}
}
