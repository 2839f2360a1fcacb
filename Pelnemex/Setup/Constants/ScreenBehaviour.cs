namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Behaviour of a screen.
	/// </summary>
	public enum ScreenBehaviour
	{
		/// <summary>
		/// Normal screen.
		/// </summary>
		Normal = 0
	}
}
