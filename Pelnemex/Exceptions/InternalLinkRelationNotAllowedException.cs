/*
 * Reports two mutually exclusive relation fields in one database. The constructor looks up both
 * tags to get their field names, so Message and Parameters later use only stored strings. The
 * values in Parameters follow the same order as the message placeholders.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class InternalLinkRelationNotAllowedException : DatabaseEngineException
    {
        /// <summary>
        /// No message goes to the base constructor; Message is overridden, and databaseInfo must be
        /// non-null because BaseName and the field lookups are read from it.
        /// </summary>
        public InternalLinkRelationNotAllowedException(string relationTag, string tag, IPelnemexDatabaseInfo databaseInfo)
        {
            RelationTag = relationTag;
            Tag = tag;
            Database = databaseInfo.BaseName;
            var relationField = databaseInfo.FindFieldByTagOrName(relationTag);
            RelationFieldName = relationField.Name;
            var field = databaseInfo.FindFieldByTagOrName(tag);
            FieldName = field.Name;
        }

        /// <summary>
        /// Composed on each read from the stored names and tags, for example "Relation field
        /// 'Parent (pa)' and other relation fields 'Child (ch)' are mutually exclusive in database
        /// 'books'."
        /// </summary>
        public override string Message
        {
            get
            {
                return
                    string.Format(
                        "Relation field '{0} ({1})' and other relation fields '{2} ({3})' are mutually exclusive in database '{4}'.",
                        RelationFieldName,
                        RelationTag,
                        FieldName,
                        Tag,
                        Database);
            }
        }

        public string RelationTag { get; private set; }
        public string RelationFieldName { get; private set; }
        public string Tag { get; private set; }
        public string FieldName { get; private set; }
        public string Database { get; private set; }

        /// <summary>
        /// Returns a new array each time, in the order of placeholders {0} to {4} in Message, so
        /// the two can be paired.
        /// </summary>
        public override object[] Parameters
        {
            get
            {
                return new[] {RelationFieldName, RelationTag, FieldName, Tag, Database};
            }
        }
    }
}
