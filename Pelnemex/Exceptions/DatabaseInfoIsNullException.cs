/*
 * Engine exception with a fixed message for a missing DatabaseInfo object.
 */
namespace Pelnemex.Exceptions
{
    public class DatabaseInfoIsNullException : DatabaseEngineException
    {
        public DatabaseInfoIsNullException() : base("DatabaseInfo is null") 
        { }
    }
}
