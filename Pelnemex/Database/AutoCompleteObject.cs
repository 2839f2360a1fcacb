/*
 * Holds one autocomplete suggestion and turns it into a standalone record with no database info.
 * The record always gets the term, gets the preferred term only when it is not blank, and never
 * gets Priref.
 */
using Pelnemex.Database;
using Pelnemex.Interfaces;
using Pelnemex.Record;

namespace Pelnemex.Database
{
    public class AutoCompleteObject : IAutoCompleteObject
    {
        public string Term { get; set; }
        public string PreferredTerm { get; set; }
        public int Priref { get; set; }

        public IPelnemexRecord ToRecord()
        {
            var record = new PelnemexRecord((IPelnemexDatabaseInfo)null, (string)null, (FieldIgnoredDelegate)null);
            record["term"] = this.Term;

            if (!string.IsNullOrWhiteSpace(this.PreferredTerm))
            {
                record["preferred_term"] = this.PreferredTerm;
            }
            return record;
        }
    }
}
