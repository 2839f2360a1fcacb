/*
 * Keeps the unparsed priref text, unlike the record exceptions here that store an int.
 */
namespace Pelnemex.Exceptions
{
    public class InvalidPrirefException : DatabaseEngineException
    {
        public InvalidPrirefException(string prirefString)
            : base(string.Format("Invalid priref: {0}", prirefString))
        {
            Priref = prirefString;
        }

        public string Priref { get; private set; }
    }
}
