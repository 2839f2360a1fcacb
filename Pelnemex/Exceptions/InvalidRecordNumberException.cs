/*
 * Accepts a priref of any type; it must be non-null, because ToString is called on it for the
 * message.
 */
namespace Pelnemex.Exceptions
{
    public class InvalidRecordNumberException : DatabaseEngineException
    {
        public InvalidRecordNumberException(object priref)
            : base("Received invalid priref:  " + priref.ToString())
        {
            Priref = priref;
        }

        public object Priref { get; private set; }
    }
}
