namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// How the media of an image field are retrieved.
	/// </summary>
	public enum MediaRetrievalType
	{
		/// <summary>
		/// From databases.
		/// </summary>
		Databases = 0
	}
}
