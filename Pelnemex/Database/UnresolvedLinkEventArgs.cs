/*
 * Describes a link from a record's field to a priref that has no record, and formats it as a
 * readable message.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    public class UnresolvedLinkEventArgs : EventArgs
    {
        public UnresolvedLinkEventArgs(IPelnemexRecord record, IFieldInfo fieldInfo, int priref)
        {
            Record = record;
            Field = fieldInfo;
            Priref = priref;
        }

        public IPelnemexRecord Record
        {get; private set;}

        public IFieldInfo Field
        {get; private set;}

        public int Priref
        {get; private set;}

        /// <summary>
        /// Reads Record, Field and Field.LinkedDatabaseInfo, so all three must be non-null when the
        /// message is built.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Deleted link to non-existent record from record {0}, field={1}, linkref={2},LinkRefTag={3}, Linked database={4}",
                Record.Priref, 
                Field.Tag,
                Priref,
                Field.LinkRefTag,
                Field.LinkedDatabaseInfo.BaseName);
        }
    }
}
