namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Where the data of a field is stored.
	/// </summary>
	public enum StorageType
	{
		/// <summary>
		/// In the record itself.
		/// </summary>
		Internal = 0
	}
}
