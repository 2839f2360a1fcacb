/*
 * Search error for a linked field whose link reference tag is missing.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class LinkRefTagNotFoundException : SearchException
    {
        /// <summary>
        /// Both arguments must be non-null, because their names are read for the message; both
        /// objects are kept whole as properties.
        /// </summary>
        public LinkRefTagNotFoundException(IPelnemexDatabaseInfo databaseInfo, IFieldInfo fieldInfo)
            : base(
                string.Format(
                    "Link reference tag not found for linked field '{0}' in database '{1}'.",
                    fieldInfo.Name,
                    databaseInfo.BaseName))
        {
            DatabaseInfo = databaseInfo;
            FieldInfo = fieldInfo;
        }

        public IFieldInfo FieldInfo { get; private set; }
        public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }
    }
}
