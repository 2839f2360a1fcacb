/*
 * Reports missing field metadata for a tag in a named database; both names appear in the message
 * and are kept as properties.
 */
namespace Pelnemex.Exceptions
{
    public class FieldInfoIsNullException : DatabaseEngineException
    {
        public FieldInfoIsNullException(string databaseName, string tag)
            : base("FieldInfo for tag '" + tag + "' in database '" + databaseName + "' is null")
        {
            DatabaseName = databaseName;
            Tag = tag;
        }

        public string DatabaseName { get; private set; }
        public string Tag { get; private set; }
    }
}
