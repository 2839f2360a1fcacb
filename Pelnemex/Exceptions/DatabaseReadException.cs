/*
 * Base for read-side engine errors; the parameterless form keeps the default exception message.
 */
namespace Pelnemex.Exceptions
{
    public class DatabaseReadException : DatabaseEngineException
    {
        public DatabaseReadException()
        {
            
        }

        public DatabaseReadException(string message) : base(message)
        {
        }
    }
}
