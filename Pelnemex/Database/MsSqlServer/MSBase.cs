#region Using directives

using System.Data.SqlClient;

#endregion

namespace Pelnemex.Database.MsSqlServer
{
	/// <summary>
	/// Base of the <b>MS SQL Server</b> readers (<see cref="MSRecordReader"/>, <see cref="MSxDocumentReader"/>):
	/// their connection and the SQL Server way of quoting names and parameters.
	/// </summary>
	internal class MSBase : DatabaseEngineBase
	{
		#region Private fields

		/// <summary>
		/// Connection object.
		/// </summary>
		protected SqlConnection connection;

		#endregion

		#region Public methods

		/// <summary>
		/// Opens the connection to the specified server and database.
		/// </summary>
		/// <param name="serverName">Name of the server (e.g. <c>host,port</c> or <c>host\instance</c>).</param>
		/// <param name="databaseName">Name of the database (catalog).</param>
		/// <param name="userName">Name of the user; when empty, integrated security is used.</param>
		/// <param name="password">The password.</param>
		public void Open(string serverName, string databaseName, string userName, string password)
		{
			// Connection failures surface here as the SqlConnection.Open exceptions, unwrapped.
			connection = new SqlConnection(ConnectionString(serverName, databaseName, userName, password));
			connection.Open();
		}

		#endregion

		#region Common commands

		/// <summary>
		/// Returns the given name placed in square brackets.
		/// </summary>
		/// <param name="name">Name of the table or column.</param>
		protected static string Name(string name)
		{
			// Brackets let names that are reserved words or contain spaces be used; e.g.
			// "wordlist" becomes "[wordlist]".
			return "[" + name + "]";
		}

		/// <summary>
		/// Returns the parameter placeholder for the given name.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		protected static string Param(string name)
		{
			return "@" + name;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Builds the SQL Server connection string: <c>Data Source</c>, <c>Initial Catalog</c> and
		/// <c>User ID</c>/<c>Password</c>, or integrated security when no user is given.
		/// </summary>
		/// <param name="serverName">Name of the server.</param>
		/// <param name="databaseName">Name of the database (catalog).</param>
		/// <param name="userName">Name of the user.</param>
		/// <param name="password">The password.</param>
		internal static string ConnectionString(string serverName, string databaseName, string userName, string password)
		{
			// The builder's setters do not accept null, so a missing server or database becomes an
			// empty value.
			var builder = new SqlConnectionStringBuilder { DataSource = serverName ?? string.Empty, InitialCatalog = databaseName ?? string.Empty };
			// With no user name, Windows integrated security is used and the password is ignored.
			if (string.IsNullOrEmpty(userName))
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.UserID = userName;
				builder.Password = password ?? string.Empty;
			}
			// The builder escapes values containing ';' or quotes, which plain concatenation would
			// not.
			return builder.ToString();
		}

		#endregion
	}
}
