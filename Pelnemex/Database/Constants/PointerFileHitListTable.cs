#region Using directives

using System;

#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the point file hitlist table
		/// </summary>
		public struct PointerFileHitListTable
		{
			/// <summary>
			///	Pointer file suffix on a database
			/// </summary>
			/// <remarks>_hitlist</remarks>
			public const string TableNameSuffix = "_hitlist";

			/// <summary>
			///	Name of the column containing the priref
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

			/// <summary>
			///	Name of the column containing the pointer file number
			/// </summary>
			/// <remarks>pfnumber</remarks>
			public const string PointerFileNumberColumn = "pfnumber";

            /// <summary>
            ///	Name of the column containing the metadata
            /// </summary>
            /// <remarks>metadata</remarks>
            public const string MetaDataColumn = "metadata";

			/// <summary>
			///	Name of the index created on the column for pfnumber
			/// </summary>
			/// <remarks>pointerFileIndex</remarks>
			public const string Index = "pointerFileIndex";

			/// <summary>
			///	Name of the index created on the column for priref
			/// </summary>
			/// <remarks>pointerfilePrirefIndex</remarks>
			public const string PrirefIndex = "pointerfilePrirefIndex";
        }
    }
}
