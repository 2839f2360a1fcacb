namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// <para>
	/// This is the ExportType enumeration. 
	/// It provides an enumeration of the different types of export routines.
	/// </para>
	/// </summary>
	public enum ExportType
	{
		/// <summary>
		/// Does not export LinkFileInfo.
		/// </summary>
		ExportWithoutLinks			= (int) 0,

		/// <summary>
		/// Re-Maps the LinkFileInfo.
		/// </summary>
		ExportWithLinks				= (int) 1,

		/// <summary>
		/// Exports the LinkFileInfo as-is.
		/// </summary>
		ExportFullRecord			= (int) 2
	}
}
