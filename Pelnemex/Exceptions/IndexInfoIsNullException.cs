/*
 * Reports missing index metadata for a tag in a named database, keeping both names as properties.
 */
namespace Pelnemex.Exceptions
{
    public class IndexInfoIsNullException : DatabaseEngineException
    {
        public IndexInfoIsNullException(string databaseName, string indexTag)
            : base("Index info for tag '" + indexTag + "' in database '" + databaseName + "' is null")
        {
            DatabaseName = databaseName;
            IndexTag = indexTag;
        }

        public string DatabaseName { get; private set; }
        public string IndexTag { get; private set; }
    }
}
