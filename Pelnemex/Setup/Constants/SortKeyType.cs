namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Type of a sort key of a method.
	/// </summary>
	public enum SortKeyType
	{
		/// <summary>
		/// Text key.
		/// </summary>
		Text = 0
	}
}
