namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Data type of a screen field.
	/// </summary>
	public enum ScreenDataType
	{
		/// <summary>
		/// Text.
		/// </summary>
		Text = 0
	}
}
