#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Hold constants relating to a specific indexed table in the database
		/// </summary>
		public struct IndexTable
		{
			/// <summary>
			///	Contains companying database suffix for an indexed table
			/// </summary>
			/// <remarks>_index</remarks>
            /// <remarks>This is the suffix for the primary word index table, and the table name creation element of Table.IndexedWordIndexFormat</remarks>
			public const string TableNameSuffix = "_index";

			/// <summary>
			///	Contains companying database suffix for an indexed table linked with priref columns
			/// </summary>
			/// <remarks>_index_priref</remarks>
            /// <remarks>Suffix for the table name creation element of Table.IndexedWordPrirefIndexFormat</remarks>
			public const string TableNamePrirefIndexSuffix = "_index_priref";

			/// <summary>
			///	Contains companying database suffix for an indexed table linked with unique columns
			/// </summary>
			/// <remarks>_index_unique</remarks>
            /// <remarks>Suffix for the table name creation element of Table.IndexedWordUniqueIndexFormat</remarks>
			public const string TableNameUniqueIndexSuffix = "_index_unique";

			/// <summary>
			///	Name of the comlumn containing the term
			/// </summary>
			/// <remarks>term</remarks>
			public const string TermColumn = "term";

			/// <summary>
			///	Name of the comlumn containing the priref
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

			/// <summary>
			///	Name of the comlumn containing the displayterm
			/// </summary>
			/// <remarks>displayterm</remarks>
			public const string DisplayTermColumn = "displayterm";

			/// <summary>
			///	Name of the comlumn containing the domain
			/// </summary>
			/// <remarks>domain</remarks>
			public const string DomainColumn = "domain";

			/// <summary>
			///	Size of the comlumn containing the domain
			/// </summary>
			/// <remarks>32</remarks>
			public const int DomainSize = 32;

			/// <summary>
			///	Name of the comlumn containing the primary flag
			/// </summary>
			/// <remarks>dmp_primary</remarks>
			public const string DmpPrimaryColumn = "dmp_primary";

			/// <summary>
			///	Size of the comlumn containing the primary flag 
			/// </summary>
			/// <remarks>4</remarks>
			public const int DmpPrimaryColumnSize = 4;

			/// <summary>
			///	Name of the comlumn containing the secondary flag
			/// </summary>
			/// <remarks>dmp_secondary</remarks>
			public const string DmpSecondaryColumn = "dmp_secondary";

			/// <summary>
			///	Size of the comlumn containing the secondary flag
			/// </summary>
			/// <remarks>4</remarks>
			public const int DmpSecondaryColumnSize = 4;

			/// <summary>
			///	Name of the comlumn containing the Language
			/// </summary>
			/// <remarks>Language</remarks>
			public const string LanguageColumn = "language";

			/// <summary>
			///	Size of the comlumn containing theLanguage
			/// </summary>
			/// <remarks>15</remarks>
			public const int LanguageColumnSize = 15;

			/// <summary>
			///	Name of the comlumn containing thestrippedterm
			/// </summary>
			/// <remarks>strippedterm</remarks>
			public const string StrippedTermColumn = "strippedterm";

			/// <summary>
			///	Contains suffix for table name for domain indexed table
			/// </summary>
			/// <remarks>_index_domain</remarks>
            /// <remarks>Suffix for the table name creation element of Table.DomainWordIndexFormat</remarks>
			public const string TableNameDomainIndexSuffix = "_index_domain";

			/// <summary>
			///	Contains suffix for table name for unique domain indexed table
			/// </summary>
			/// <remarks>_index_domain_term</remarks>
            /// <remarks>Suffix for the table name creation element of Table.UniqueDomainWordIndexFormat</remarks>
			public const string TableNameUniqueDomainIndexSuffix = "_index_domain_term";
		}
	}
}
