#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the meta data table
		/// </summary>
		public struct MetaDataTable
		{
			/// <summary>
			///	Name of the column containing the table name
			/// </summary>
			/// <remarks>table_name</remarks>
			public const string TableNameColumn = "table_name";

			/// <summary>
			///	Name of the column containing the column name
			/// </summary>
			/// <remarks>column_name</remarks>
			public const string ColumnNameColumn = "column_name";

			/// <summary>
			///	Name of the column containing the name name
			/// </summary>
			/// <remarks>name</remarks>
			public const string IndexNameColumn = "name";

			/// <summary>
			///	Name of the column contaning the is primary key flag 
			/// </summary>
			/// <remarks>is_primary_key</remarks>
			public const string PrimaryKeyColumn = "is_primary_key";
        }
    }
}
