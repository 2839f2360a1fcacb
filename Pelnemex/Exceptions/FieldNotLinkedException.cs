/*
 * Search error for a field that is not linked, raised in one of two forms. One form names the
 * field and the thesaurus operator that needs a link. The other reports a missing forward
 * reference tag in a named database.
 */
using Pelnemex.Interfaces;
using Pelnemex.Constants;

namespace Pelnemex.Exceptions
{
    public class FieldNotLinkedException : SearchException
    {
        /// <summary>
        /// fieldInfo must be non-null, because its Name is read for the message.
        /// </summary>
        public FieldNotLinkedException(IFieldInfo fieldInfo, SearchOperator searchOperator)
            : base(
                string.Format(
                    "The field '{0}' is not a linked field. Thesaurus based searched using the '{1}' operator can only be used on linked fields.",
                    fieldInfo.Name,
                    searchOperator))
        {
            FieldName = fieldInfo.Name;
            SearchOperator = searchOperator;
        }

        /// <summary>
        /// SearchOperator keeps its default value here, and the database name appears only in the
        /// message, not in a property.
        /// </summary>
        public FieldNotLinkedException(string fieldTag, string databaseName)
            : base(string.Format(" Missing forward reference tag '{0}' in database '{1}' not allowed; create linkref or change type to Integer.", fieldTag, databaseName))
        {
            FieldName = fieldTag;
        }

        public string FieldName { get; private set; }
        public SearchOperator SearchOperator { get; private set; }
    }
}
