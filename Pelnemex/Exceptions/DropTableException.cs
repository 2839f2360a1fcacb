/*
 * Engine error for a failed table drop, combining the table name and the detail message.
 */
namespace Pelnemex.Exceptions
{
	public class DropTableException : DatabaseEngineException
	{
		public DropTableException(string tableName, string message)
			: base("Error dropping table '" + tableName + "'\n(" + message + ")") {
			TableName = tableName;
			Message = message;
		}

		public string TableName { get; private set; }
		/// <summary>
		/// Holds only the raw detail; through an Exception-typed reference, Message returns the
		/// combined text given to the base constructor instead.
		/// </summary>
		public string Message { get; private set; }
	}
}
