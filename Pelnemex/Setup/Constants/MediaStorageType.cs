namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Where the media of an image field are stored.
	/// </summary>
	public enum MediaStorageType
	{
		/// <summary>
		/// In a database.
		/// </summary>
		Database = 0
	}
}
