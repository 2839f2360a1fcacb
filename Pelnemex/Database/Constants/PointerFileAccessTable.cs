#region Using directives

using System;

#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the point file access table
		/// </summary>
		public struct PointerFileAccessTable
		{
			/// <summary>
			///	Pointer file suffix on a database
			/// </summary>
			/// <remarks>_access</remarks>
			public const string TableNameSuffix = "_access";

			/// <summary>
			///	Name of the column containing the pointer file number
			/// </summary>
			/// <remarks>pfnumber</remarks>
			public const string PointerFileNumberColumn = "pfnumber";

			/// <summary>
			///	Name of the column containing the role
			/// </summary>
			/// <remarks>role</remarks>
			public const string RoleColumn = "role";

			/// <summary>
			///	Size of the column containing the role
			/// </summary>
			/// <remarks>64</remarks>
			public const int RoleSize = 64;

            /// <summary>
            ///	Name of the column containing the rights
            /// </summary>
            /// <remarks>rights</remarks>
            public const string RightsColumn = "rights";

			/// <summary>
			///	Name of the index created on the column pfnumber
			/// </summary>
			/// <remarks>pfaccessindex</remarks>
			public const string Index = "pfaccessindex";

			/// <summary>
			///	Name of the index created on the column role
			/// </summary>
			/// <remarks>pfaccessroleindex</remarks>
			public const string RoleIndex = "pfaccessroleindex";
        }
    }
}
