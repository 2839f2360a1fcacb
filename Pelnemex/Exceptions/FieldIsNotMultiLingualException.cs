/*
 * Write error for multilingual data aimed at a monolingual field. The record is passed to
 * DatabaseWriteException, so ToString shows that record when one is given. The database name is
 * stored but not shown in the message.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class FieldIsNotMultiLingualException : DatabaseWriteException
    {
        public FieldIsNotMultiLingualException(IPelnemexRecord record, string fieldName, string databaseName)
            : base(record, string.Format("Attempt to write mutilingual data in a monolingual field '{0}'", fieldName))
        {
            FieldName = fieldName;
            DatabaseName = databaseName;
        }

        public string FieldName { get; private set; }
        public string DatabaseName { get; private set; }
    }
}
