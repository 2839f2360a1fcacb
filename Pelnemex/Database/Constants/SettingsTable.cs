#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the the settings table
		/// </summary>
		public struct SettingsTable
		{
			/// <summary>
			///	Name of the settings table
			/// </summary>
			/// <remarks>application_settings</remarks>
            public const string TableName = "application_settings";

			/// <summary>
			///	Name of the column containing the application property
			/// </summary>
			/// <remarks>application</remarks>
			public const string ApplicationColumn = "application";

			/// <summary>
			///	Name of the column containing the userid property
			/// </summary>
			/// <remarks>userid</remarks>
			public const string UserIdColumn = "userid";

			/// <summary>
			///	Name of the column containing the Database property
			/// </summary>
			/// <remarks>databasename</remarks>
			public const string DatabaseColumn = "databasename";

			/// <summary>
			///	Name of the column containing the ID property
			/// </summary>
			/// <remarks>settingid</remarks>
			public const string IdColumn = "settingid";

			/// <summary>
			///	Size of the column containing the application property
			/// </summary>
			/// <remarks>256</remarks>
			public const int ApplicationColumnSize = 256;

			/// <summary>
			///	Size of the column containing the userid property
			/// </summary>
			/// <remarks>256</remarks>
			public const int UserIdColumnSize = 256;

			/// <summary>
			///	Size of the column containing the Database property
			/// </summary>
			/// <remarks>256</remarks>
			public const int DatabaseColumnSize = 256;

			/// <summary>
			///	Size of the column containing the ID property
			/// </summary>
			/// <remarks>256</remarks>
			public const int IdColumnSize = 256;

			/// <summary>
			///	Name of the data column.
			/// </summary>
			/// <remarks>data</remarks>
			
			public const string DataColumn = "data";
        }
    }
}
