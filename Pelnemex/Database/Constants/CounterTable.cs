#region Using directives

using System;

#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Describes constants relating to the counter table in the database
		/// </summary>
		public struct CounterTable
		{
			/// <summary>
			///	Table name
			/// </summary>
			/// <remarks>auto_numbering</remarks>
			public const string TableName = "auto_numbering";

			/// <summary>
			///		Name of the column containing database names
			/// </summary>
			/// <remarks>database_name</remarks>
			public const string DatabaseNameColumn = "database_name";

			/// <summary>
			///		Database name column size
			/// </summary>
			/// <remarks>32</remarks> 
			public const int DatabaseNameSize = 32;

            /// <summary>
            ///		Name of the column containing tags
            /// </summary>
            /// <remarks>tag</remarks>
			public const string TagColumn = "tag";

			/// <summary>
			///		Tag column size
			/// </summary>
			/// <remarks>2</remarks>
			public const int TagSize = 2;

			/// <summary>
			///		Name of the counter column
			/// </summary>
			/// <remarks>counter</remarks>
			public const string CounterColumn = "counter";

			/// <summary>
			///		Name of the index
			/// </summary>
			/// <remarks>auto_numbering_index</remarks>
			public const string Index = "auto_numbering_index";

			/// <summary>
			///	Empty tag string 
			/// </summary>
            /// <remarks>Assume maximum tag value, as the below is used when obtaining the greatest (max) counter value for a given database from auto_numbering.</remarks>
            /// <remarks>  </remarks>
			public const string EmptyTag = "  ";
        }
    }
}
