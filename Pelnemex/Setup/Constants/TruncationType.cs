namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Truncation of search keys of a method.
	/// </summary>
	public enum TruncationType
	{
		/// <summary>
		/// The default truncation of the index.
		/// </summary>
		Default = 1
	}
}
