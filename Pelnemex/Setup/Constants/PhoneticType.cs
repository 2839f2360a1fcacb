namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Phonetic key method of an index.
	/// </summary>
	public enum PhoneticType
	{
		/// <summary>
		/// No phonetic keys.
		/// </summary>
		None = 0
	}
}
