namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Wrapping of the text of a screen field.
	/// </summary>
	public enum WrapMode
	{
		/// <summary>
		/// No wrapping.
		/// </summary>
		None = 0
	}
}
