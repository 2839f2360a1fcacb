#region Using directives

using System;

#endregion

namespace Pelnemex.Database.Constants
{
	public partial class Tables
	{
		/// <summary>
		/// Constants relating to the point file table
		/// </summary>
		public struct PointerFileTable
		{
            /// <summary>
            ///	Name of the column containing the data
            /// </summary>
            /// <remarks>data</remarks>
            public const string OldDataColumn = "data";

            /// <summary>
            ///	Old table name suffix for the pointer file table
            /// </summary>
            /// <remarks>_pointerfiles</remarks>
            /// <remarks>Pre v5. Used to be the table in which point files were stored.</remarks>
            public const string OldTableNameSuffix = "_pointerfiles";

			/// <summary>
			///	Current table name suffix for the pointer file table
			/// </summary>
			/// <remarks>_pointerfiles2</remarks>
            /// <remarks>CAUTION: This table suffix are different depending on storage system. e.g. For Xml:  '_pointerfiles2.xml'.</remarks>
            /// <remarks>Matches FileBasedDatabase.PointerFileFileExtension.</remarks>
            public const string TableNameSuffix = "_pointerfiles2";

			/// <summary>
			///	Name of the column containing the pointer file number
			/// </summary>
			/// <remarks>pfnumber</remarks>
			public const string PointerFileNumberColumn = "pfnumber";

			/// <summary>
			///	Name of the old pointer file number column. 
			/// </summary>
			/// <remarks>number</remarks>
            /// <remarks>For Xml storage, number is passed to the method MakeOldPointerFile where it is renamed to pfnumber.</remarks>
			public const string OldPointerFileNumberColumn = "number";

			/// <summary>
			///	Name of the column containing the owner
			/// </summary>
			/// <remarks>owner</remarks>
			public const string OwnerColumn = "owner";

			/// <summary>
			///	Name of the column containing the title
			/// </summary>
			/// <remarks>title</remarks>
			public const string TitleColumn = "title";

			/// <summary>
			///	Name of the column containing the selection statement
			/// </summary>
			/// <remarks>selectionstatement</remarks>
			public const string SelectionStatementColumn = "selectionstatement";

			/// <summary>
			///	Name of the column containing the sort statement
			/// </summary>
			/// <remarks>sortstatement</remarks>
			public const string SortStatementColumn = "sortstatement";

			/// <summary>
			///	Name of the column containing the print statement
			/// </summary>
			/// <remarks>printstatement</remarks>
			public const string PrintStatementColumn = "printstatement";

			/// <summary>
			///	Name of the column containing the modification date
			/// </summary>
            /// <remarks>modification</remarks>
			public const string ModificationColumn = "modification";
            
			/// <summary>
			///	Name of the column containing the creation date
			/// </summary>
			/// <remarks>creation</remarks>
			public const string CreationColumn = "creation";

			/// <summary>
			///	Name of the column containing the last runtime
			/// </summary>
			/// <remarks>lastrun</remarks>
			public const string LastrunColumn = "lastrun";

			/// <summary>
			///	Name of the column containing the expiry date
			/// </summary>
			/// <remarks>expires</remarks>
			public const string ExpiresColumn = "expires";

			/// <summary>
			///	Name of the column containing the caption used in an exported file
			/// </summary>
			/// <remarks>caption</remarks>
			public const string CaptionColumn = "caption";

			/// <summary>
			///	Name of the column containing the FACS object name used in an exported file
			/// </summary>
			/// <remarks>facsname</remarks>
			public const string FacsNameColumn = "facsname";

			/// <summary>
			///	Name of the column containing the frequency indication
			/// </summary>
			/// <remarks>frequency</remarks>
			public const string FrequencyColumn = "frequency";

			/// <summary>
			///	Name of the column containing the language indication
			/// </summary>
			/// <remarks>language</remarks>
			public const string LanguageColumn = "language";

			/// <summary>
			///	Name of the column containing the prune mode indication
			/// </summary>
			/// <remarks>prunemode</remarks>
			public const string PruneModeColumn = "prunemode";

			/// <summary>
			///	Name of the column containing the delivery method indication
			/// </summary>
			/// <remarks>deliverymethod</remarks>
			public const string DeliveryMethodColumn = "deliverymethod";

			/// <summary>
			///	Name of the column containing the mail format indication
			/// </summary>
			/// <remarks>mailformat</remarks>
			public const string MailformatColumn = "mailformat";

			/// <summary>
			///	Name of the column containing the suspended flag
			/// </summary>
			/// <remarks>suspended</remarks>
			public const string SuspendedColumn = "suspended";

			/// <summary>
			///	Name of the column containing the limit
			/// </summary>
			/// <remarks>limit</remarks>
			public const string LimitColumn = "limit";

			/// <summary>
			///	Name of the column containing the printer destination indication
			/// </summary>
			/// <remarks>printerdestination</remarks>
			public const string PrinterDestinationColumn = "printerdestination";

			/// <summary>
			///	Name of the column containing the subject
			/// </summary>
			/// <remarks>subject</remarks>
			public const string SubjectColumn = "subject";

			/// <summary>
			///	Name of the column containing the comment
			/// </summary>
			/// <remarks>pfcomment</remarks>
			public const string CommentColumn = "pfcomment";

            /// <summary>
            ///	Name of the column containing the randomize statement
            /// </summary>
            /// <remarks>randomizestatement</remarks>
            public const string RandomizeColumn = "randomizestatement";

			/// <summary>
			///	Name of the column containing the output format name
			/// </summary>
			/// <remarks>outputformat</remarks>
			public const string OutputFormatColumn = "outputformat";

			/// <summary>
			///	Name of the index created for the table
			/// </summary>
			/// <remarks>pointerfileindex</remarks>
			public const string Index = "pointerfileindex";

			/// <summary>
			///	Name of the index created on the hit count column
			/// </summary>
			/// <remarks>pointerfilehitindex</remarks>
			public const string HitIndex = "pointerfilehitindex";

			/// <summary>
			///	Name of the column containing the hit count
			/// </summary>
			/// <remarks>hitcount</remarks>
			public const string HitCountColum = "hitcount";
        }
    }
}
