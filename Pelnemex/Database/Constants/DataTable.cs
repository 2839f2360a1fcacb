#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the data in the database
		/// </summary>
		public struct DataTable
		{
			/// <summary>
			///	Name of the column containing the priref
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

			/// <summary>
			///	Name of the column containing the creation column
			/// </summary>
			/// <remarks>creation</remarks>
			public const string CreationColumn = "creation";

			/// <summary>
			///	Name of the column containing the modification column
			/// </summary>
			/// <remarks>modification</remarks>
			public const string ModificationColumn = "modification";

            /// <summary>
            ///	Name of the column containing the indexed column
            /// </summary>
            /// <remarks>indexed</remarks>
            public const string IndexedColumn = "indexed";

			/// <summary>
			///	Name of the column containing the data column
			/// </summary>
			/// <remarks>data</remarks>
			public const string DataColumn = "data";

			/// <summary>
			///	Name of the index on the indexed column
			/// </summary>
			/// <remarks>indexed_index</remarks>
			public const string IndexedIndex = "indexed_index";

			/// <summary>
			///	Name of the index on the owner column
			/// </summary>
			/// <remarks>access_index</remarks>
			public const string AccessIndex = "access_index";

            /// <summary>
            ///	Name of the column containing the owner column
            /// </summary>
            /// <remarks>owner</remarks>
            public const string OwnerColumn = "owner";

			/// <summary>
			///	Size of the column containing the owner column
			/// </summary>
			/// <remarks>32</remarks>
			public const int OwnerColumnSize = 32;
		}
	}
}
