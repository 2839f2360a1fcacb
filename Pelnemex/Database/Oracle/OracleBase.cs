using System.Data.OracleClient;

namespace Pelnemex.Database.Oracle
{
    /// <summary>
    /// Wraps one Oracle connection per instance. Open sets it, and derived readers build their
    /// commands from it.
    /// </summary>
    internal class OracleBase : DatabaseEngineBase
    {
        #region Private fields

        /// <summary>
        /// Connection object.
        /// </summary>
        protected OracleConnection connection;

        #endregion

        #region  Public methods

        /// <summary>
        /// Opens the specified server name.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public void Open(string serverName, string databaseName, string userName, string password)
        {
            // Only server, user and password go into the connection string; databaseName is not
            // used here.
            var connectionString = GetConnectionString(serverName, userName, password);
            connection = new OracleConnection(connectionString);
            connection.Open();

        }

        #endregion 

        #region Protected methods

        #endregion 

        #region Common commands

        /// <summary>
        /// Names the specified name.
        /// </summary>
        /// <param name="name">Name of the table.</param>
        protected static string Name(string name)
        {
            // Returns the identifier unchanged, without quoting, so the name is placed into the
            // SQL as given.
            return name;
        }

        /// <summary>
        /// Params the specified name.
        /// </summary>
        /// <param name="name">Name of the table.</param>
        protected static string Param(string name)
        {
            // Oracle bind variables use a colon prefix, e.g. Param("priref") gives ":priref".
            return ":" + name;
        }
        #endregion

        #region Private methods

        private string GetConnectionString(string serverName, string userName, string password)
        {
            var builder = new OracleConnectionStringBuilder { DataSource = serverName, UserID = userName, Password = password };
            return builder.ToString();
        }
        #endregion

        #region Helper classes

        #endregion
    }
}
