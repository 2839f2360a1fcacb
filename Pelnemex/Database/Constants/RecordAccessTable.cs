#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the record access table
		/// </summary>
		public struct RecordAccessTable
		{
			/// <summary>
			///	Name of the column containing the priref
			/// </summary>
			/// <remarks>priref</remarks>
			public const string PrirefColumn = "priref";

			/// <summary>
			///	Name of the record access table suffix on a database
			/// </summary>
			/// <remarks>_record_access</remarks>
			public const string TableNameSuffix = "_record_access";

			/// <summary>
			///	Name of the column containing the role
			/// </summary>
			/// <remarks>role</remarks>
			public const string RoleColumn = "role";

			/// <summary>
			///	Size of the column containing the role
			/// </summary>
			/// <remarks>100</remarks>
			public const int RoleColumnSize = 100;

			/// <summary>
			///	Name of the column containing the rights
			/// </summary>
			/// <remarks>rights</remarks>
			public const string RightsColumn = "rights";

            /// <summary>
            ///	Name of the access index on the role and rights columns
            /// </summary>
            /// <remarks>access_index</remarks>
            public const string AccessIndex = "access_index";
        }
    }
}
