#region Using directives

using System;

#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the point file email table
		/// </summary>
		public struct PointerFileEmailTable
		{
			/// <summary>
			///	Pointer file suffix on a database
			/// </summary>
			/// <remarks>_email</remarks>
			public const string TableNameSuffix = "_email";

			/// <summary>
			///	Name of the column containing the pointer file number
			/// </summary>
			/// <remarks>pfnumber</remarks>
			public const string PointerFileNumberColumn = "pfnumber";

			/// <summary>
			///	Name of the column containing the email address
			/// </summary>
			/// <remarks>email</remarks>
			public const string EmailColumn = "email";

			/// <summary>
			///	Size of the column containing the email address
			/// </summary>
			/// <remarks>64</remarks>
			public const int EmailSize = 64;

			/// <summary>
			///	Name of the index created on the column pfnumber
			/// </summary>
			/// <remarks>pointerfileemailindex</remarks>
			public const string Index = "pointerfileemailindex";
		}
	}
}
