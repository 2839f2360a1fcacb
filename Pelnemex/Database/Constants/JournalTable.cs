#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the journal table
		/// </summary>
		public struct JournalTable
		{
			/// <summary>
			///	Journal table suffix on a database
			/// </summary>
			/// <remarks>_record_journal</remarks>
			public const string TableNameSuffix = "_record_journal";

			/// <summary>
			///	Name of the column containing the priref
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

			/// <summary>
			///	Name of the column containing the tag
			/// </summary>
			/// <remarks>tag</remarks>
			public const string TagColumn = "tag";

			/// <summary>
			///	Size of the column containing the tag
			/// </summary>
			/// <remarks>2</remarks>
			public const int TagSize = 2;

			/// <summary>
			///	Name of the column containing the occurence
			/// </summary>
			/// <remarks>occurrence</remarks>
			public const string OccurrenceColumn = "occurrence";

            /// <summary>
            ///	Name of the column containing the language
            /// </summary>
            /// <remarks>Language</remarks>
            public const string LangColumn = "language";

			/// <summary>
			///	Size of the column containing the language
			/// </summary>
			/// <remarks>5</remarks>
			public const int LangSize = 5;

            /// <summary>
            ///	Name of the column containing the modification
            /// </summary>
            /// <remarks>modification</remarks>
            public const string ModificationColumn = "modification";

			/// <summary>
			///	Name of the column containing the user
			/// </summary>
			/// <remarks>user</remarks>
			public const string UserColumn = "user";

			/// <summary>
			///	Size of the column containing the user
			/// </summary>
			/// <remarks>32</remarks>
			public const int UserSize = 32;

			/// <summary>
			///	Name of the column containing the data
			/// </summary>
			/// <remarks>data</remarks>
			public const string DataColumn = "data";
        }
    }
}
