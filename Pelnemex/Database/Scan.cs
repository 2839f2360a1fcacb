using Pelnemex.Interfaces;
using Pelnemex.Setup.Exceptions;

namespace Pelnemex.Database
{
    /// <summary>
    /// Class for handling scan of one index.
    /// </summary>
    public class Scan
    {
        /// <summary>
        /// Creates a scan on a given index.
        /// </summary>
        /// <param name="databaseEngine">The database engine through which the database commands will be executed.</param>
        /// <param name="databaseInfo">Database information for the target database.</param>
        /// <param name="fieldNameOrTag">Name or tag of the field.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="startFrom">The value from which the scan will start.</param>
        /// <param name="limit">The amount of items to output.</param>
        /// <param name="language">Language.</param>
        /// <param name="domainName">Domain name to use. Can be null to use default.</param>
        public Scan(IDatabaseEngine databaseEngine, IPelnemexDatabaseInfo databaseInfo, string fieldNameOrTag, string searchValue, int startFrom, int limit, string language, string domainName)
        {
            // For "wordlist" nothing is scanned and Result stays null.
            if (fieldNameOrTag == "wordlist") return;
            var fieldInformation = databaseInfo.FindFieldByTagOrName(fieldNameOrTag);
            if (fieldInformation == null) throw new FieldNotFoundException(fieldNameOrTag, databaseInfo.BaseName, null);
            if (!fieldInformation.IsLinked)
            {
                // Only non-linked fields must be indexed. A linked field skips this check because
                // it is scanned through the remote index.
                if (!fieldInformation.Indexed) throw new Exceptions.FieldNotIndexedException(fieldInformation.Name, databaseInfo.BaseName);
                var indexInformation = fieldInformation.PreferredIndex;
                Result = databaseEngine.ScanLocalIndex(fieldInformation, indexInformation, searchValue, startFrom, limit, language, domainName);
                return;
            }
            // A linked field with no link-ref tag leaves Result null instead of raising an error.
            if (string.IsNullOrEmpty(fieldInformation.LinkRefTag)) return;
            // The field's preferred index is used first, then the index found for its link-ref
            // tag. Whichever index results, including null, is passed to ScanRemoteIndex.
            var info = fieldInformation.PreferredIndex ?? databaseInfo.FindIndex(fieldInformation.LinkRefTag);
            Result = databaseEngine.ScanRemoteIndex(fieldInformation, info, searchValue, startFrom, limit, language, domainName);
        }

        /// <summary>
        /// Get the result as a key list from this scan.
        /// </summary>
        public IScanResult Result { get; private set; }
    }
}
