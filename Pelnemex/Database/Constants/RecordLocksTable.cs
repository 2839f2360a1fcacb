#region Using directives

using System;

#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the record locks table
		/// </summary>
		public struct RecordLocksTable
		{
			/// <summary>
			///	Name of the record locks table
			/// </summary>
            /// <remarks>recordlocks</remarks>
            public const string TableName = "recordlocks";

			/// <summary>
			///	Name of the column containing the database name
			/// </summary>
			/// <remarks>database_name</remarks>
			public const string DatabaseNameColumn = "database_name";

			/// <summary>
			///	Size of the database name 
			/// </summary>
			/// <remarks>32</remarks>
			public const int DatabaseNameSize = 32;

			/// <summary>
			///	Name of the column containing the priref
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

            /// <summary>
            ///	Name of the column containing the id
            /// </summary>
            /// <remarks>id</remarks>
            public const string IdColumn = "id";

			/// <summary>
			///	Size of the column containing the id
			/// </summary>
			/// <remarks>64</remarks>
			public const int IdSize = 64;

			/// <summary>
			///	Name of the column containing the lock time
			/// </summary>
			/// <remarks>lockTime</remarks>
			public const string LockTimeColumn = "lockTime";

			/// <summary>
			///	Name of the column containing the information
			/// </summary>
			/// <remarks>info</remarks>
			public const string LockInfoColumn = "info";

			/// <summary>
			///	Size of the column containing the information
			/// </summary>
			/// <remarks>100</remarks>
			public const int LockInfoColumnSize = 100;

			/// <summary>
			///	Name of the index
			/// </summary>
			/// <remarks>recordlocks_index</remarks>
			public const string Index = "recordlocks_index";
		}
	}
}
