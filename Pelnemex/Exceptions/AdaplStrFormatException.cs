/*
 * Exception for a rejected str$ format string; the offending format is embedded in the message and
 * also kept in Format.
 */
namespace Pelnemex.Exceptions
{
    public class AdaplStrFormatException : AdaplException
    {
        public AdaplStrFormatException(string format) : base(string.Format("Invalid format string found:  str$({0})", format))
        {
            Format = format;
        }

        public string Format { get; private set; }
    }
}
