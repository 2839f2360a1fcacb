/*
 * Reports an integer value rejected for a field of a database record.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class IntegerValidationException : Exception
    {
        /// <summary>
        /// fieldInfo and its DatabaseInfo must be non-null for the message; priref appears only in
        /// the message text and is not kept in a property.
        /// </summary>
        public IntegerValidationException(IFieldInfo fieldInfo, string value, int priref)
            : base(string.Format("Invalid integer value '{0}' for Field '{1}' in database '{2}', record number {3}", value, fieldInfo.Tag, fieldInfo.DatabaseInfo.BaseName, priref))
        {
            FieldInfo = fieldInfo;
            Value = value;
        }

        public string Value { get; private set; }
        public IFieldInfo FieldInfo { get; private set; }
    }
}
