namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Kind of screen of a method or data source.
	/// </summary>
	public enum ScreenType
	{
		/// <summary>
		/// Detail screen.
		/// </summary>
		Detail = 0,

		/// <summary>
		/// Brief (list) screen.
		/// </summary>
		List = 1,

		/// <summary>
		/// Search screen.
		/// </summary>
		Search = 2
	}
}
