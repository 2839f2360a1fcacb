#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Desribes constants relating to the full text database table
		/// </summary>
		public struct FullTextTable
		{
			/// <summary>
			///	Name of the table that holds the full text indexes
			/// </summary>
			/// <remarks>full_text_index</remarks>
			public const string TableName = "full_text_index";

			/// <summary>
			///	Name of the column containing the term property
			/// </summary>
			/// <remarks>term</remarks>
			public const string TermColumn = "term";

			/// <summary>
			///	Name of the column containing the priref property
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

			/// <summary>
			///	Name of the column containing the baseName property
			/// </summary>
			/// <remarks>baseName</remarks>
			public const string BaseNameColumn = "baseName";

			/// <summary>
			///	Size of the column containing the baseName property
			/// </summary>
			/// <remarks>8</remarks>
			public const int BaseNameSize = 8;

			/// <summary>
			///	Name of the column containing the tag property
			/// </summary>
			/// <remarks>tag</remarks>
			public const string TagColumn = "tag";

			/// <summary>
			///	Size of the column containing the tag property
			/// </summary>
			/// <remarks>2</remarks>
			public const int TagSize = 2;

			/// <summary>
			///	Name of the column containing the occ property
			/// </summary>
			/// <remarks>occ</remarks>
			public const string OccColumn = "occ";

			/// <summary>
			///	Name of the column containing the language property
			/// </summary>
			/// <remarks>lang</remarks>
			public const string LangColumn = "lang";

			/// <summary>
			///	Size of the column containing thelanguageproperty
			/// </summary>
			/// <remarks>5</remarks>
			public const int LangSize = 5;

            /// <summary>
            ///	Name of the column containing the position property
            /// </summary>
            /// <remarks>pos</remarks>
            public const string PosColumn = "pos";

            /// <summary>
            /// Suffix used to indicate a full text index table
            /// </summary>
            public const string FullTextIndexSuffix = "_fulltext";
		}
	}
}
