/*
 * Write error for forcing data into a field that does not allow it, keeping the field info and the
 * rejected data.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class ForcingNotAllowedException : DatabaseWriteException
    {
        /// <summary>
        /// Both field and field.DatabaseInfo must be non-null, because the message reads
        /// InvariantName and BaseName from them.
        /// </summary>
        public ForcingNotAllowedException(IFieldInfo field, string data)
            : base("Forcing is not allowed for field '" + field.InvariantName + "' in database '" + field.DatabaseInfo.BaseName + "', data='" + data + "'")
        {
            Field = field;
            Data = data;
        }

        public IFieldInfo Field { get; private set; }
        public string Data { get; private set; }
    }
}
