using Pelnemex.Constants;
using Pelnemex.Exceptions;

namespace Pelnemex.Query
{
    /// <summary>
    /// Shared names and sizes for the PelnemexSQL index tables. Suffixes are appended to a base
    /// table name, so books gives books_index, books_index_priref, books_index_unique and
    /// books_index_domain. These are const values, so other assemblies compile the values into
    /// their own code and must be rebuilt whenever one of them changes. The sizes fix column
    /// widths, so stored domains, languages and dmp codes must fit within them.
    /// </summary>
    public struct IndexTable
    {
        /// <summary>
        /// Generic table name suffix for PelnemexSQL index tables. 
        /// </summary>
        public const string TableNameSuffix = "_index";

        /// <summary>
        /// Table name suffix specifically for the priref index (which does not have any normalization).
        /// </summary>
        public const string TableNamePrirefIndexSuffix = TableNameSuffix + "_priref";

        /// <summary>
        /// Table name suffix for unique indexes.
        /// </summary>
        public const string TableNameUniqueIndexSuffix = TableNameSuffix + "_unique";

        /// <summary>
        /// Name of the term column in index tables.
        /// </summary>
        public const string TermColumn = "term";

        /// <summary>
        /// Name of the priref column in index tables.
        /// </summary>
        public const string PrirefColumn = "priref";

        /// <summary>
        /// Name of the display term column in unique index tables.
        /// </summary>
        public const string DisplayTermColumn = "displayterm";

        /// <summary>
        /// Name of the domain column in unique index tables.
        /// </summary>
        public const string DomainColumn = "domain";

        /// <summary>
        /// The size of the domain name.
        /// </summary>
        public const int DomainSize = 32; 

        /// <summary>
        /// Name of the domain display format primary column in the unique index table.
        /// </summary>
        public const string DmpPrimaryColumn = "dmp_primary";

        /// <summary>
        /// The size of the Dmp_Primary column. This must be the same for all systems
        /// </summary>
        public const int DmpPrimaryColumnSize = 4;

        /// <summary>
        /// Name of the domain display format secondary column in the unique index table.
        /// </summary>
        public const string DmpSecondaryColumn = "dmp_secondary";


        /// <summary>
        /// The size of the Dmp_Secondary column. This must be the same for all systems
        /// </summary>
        public const int DmpSecondaryColumnSize = 4;

        /// <summary>
        /// Name of the language column of index tables.
        /// </summary>
        public const string LanguageColumn = "language";

        /// <summary>
        /// Widh of the language column.
        /// </summary>
        public const int LanguageColumnSize = 6;

        /// <summary>
        /// Name of stripped term column for unique and sort indexes.
        /// </summary>
        public const string StrippedTermColumn = "strippedterm";

        /// <summary>
        /// Generic domain index table suffix for PelnemexSQL domain index tables. 
        /// </summary>
        public const string TableNameDomainIndexSuffix = TableNameSuffix + "_domain";

    }
}
