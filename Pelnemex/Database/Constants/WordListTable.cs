#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the wordlist database table
		/// </summary>
		public struct WordListTable
		{
			/// <summary>
			///	Name of the wordlist table
			/// </summary>
			/// <remarks>wordlist</remarks>
			public const string TableName = "wordlist";
            
            /// <summary>
            ///	Name of the column containing the term
            /// </summary>
            /// <remarks>term</remarks>
            public const string TermColumn = "term";

			/// <summary>
			///	Name of the column containing the display term
			/// </summary>
			/// <remarks>displayterm</remarks>
			public const string DisplayTermColumn = "displayterm";

			/// <summary>
			///	Name of the column containing the word number
			/// </summary>
			/// <remarks>wordnumber</remarks>
			public const string WordNumberColumn = "wordnumber";

			/// <summary>
			///	Name of the column containing the primary flag
			/// </summary>
			/// <remarks>dmp_primary</remarks>
			public const string DmpPrimaryColumn = "dmp_primary";

			/// <summary>
			///	Size of the DMP primary column
			/// </summary>
			/// <remarks>4</remarks> 
			public const int DmpPrimaryColumnSize = 4;

			/// <summary>
			///	Name of the column containing the secondary flag
			/// </summary>
			/// <remarks>dmp_secondary</remarks>
			public const string DmpSecondaryColumn = "dmp_secondary";

			/// <summary>
			///	Size of the DMP secondary column
			/// </summary>
			/// <remarks>4</remarks> 
			public const int DmpSecondaryColumnSize = 4;

			/// <summary>
			///	Name of the column containing the language value
			/// </summary>
			/// <remarks>language</remarks>
			public const string LanguageColumn = "language";

			/// <summary>
			///	Size of the language column
			/// </summary>
			/// <remarks>15</remarks>
			public const int LanguageColumnSize = 15;

			/// <summary>
			///	Name of the column containing the stripped term value
			/// </summary>
			/// <remarks>strippedterm</remarks>
			public const string StrippedTermColumn = "strippedterm";

			/// <summary>
			///	Name of the index on the wordlist table
			/// </summary>
			/// <remarks>wordlistindex</remarks>
			public const string WordListIndex = "wordlistindex";

			/// <summary>
			///	Name of the index on the wordlist table
			/// </summary>
			/// <remarks>wordlistnumberindex</remarks>
			public const string WordListNumberIndex = "wordlistnumberindex";

            /// <summary>
			///	Maximum Word Size
			/// </summary>
			/// <remarks>32</remarks>
            public const int MaxWordSize = 32;
}
}
}
