/*
 * Reports an occurrence index that is not valid for a tag in one database record, keeping every
 * value in the message as a property.
 */
using Pelnemex.Interfaces;
using System;

namespace Pelnemex.Exceptions
{
    public class InvalidOccurrenceException : Exception
    {
        /// <summary>
        /// databaseInfo may be null, which leaves the database name empty: (4, "ti", 9, null) gives
        /// "Invalid occurrence: '9' for tag 'ti' in database '', record 4".
        /// </summary>
        public InvalidOccurrenceException(int priref, string tag, int occ, IPelnemexDatabaseInfo databaseInfo)
            : base(string.Format("Invalid occurrence: '{0}' for tag '{1}' in database '{2}', record {3}", occ, tag, databaseInfo != null ? databaseInfo.BaseName: "", priref ))
        {
            Priref = priref;
            DatabaseInfo = databaseInfo;
            Tag = tag;
            Occ = occ;
        }

        public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }
        public int Priref { get; private set; }
        public string Tag { get; private set; }
        public int Occ { get; private set; }
    }
}
