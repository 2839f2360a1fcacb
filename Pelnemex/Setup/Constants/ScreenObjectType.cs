namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Type of an object on a screen.
	/// </summary>
	public enum ScreenObjectType
	{
		/// <summary>
		/// Data object.
		/// </summary>
		Data = 0,

		/// <summary>
		/// Label object.
		/// </summary>
		Label = 1,

		/// <summary>
		/// Box object.
		/// </summary>
		Box = 2,

		/// <summary>
		/// Button object.
		/// </summary>
		Button = 3,

		/// <summary>
		/// Calculation object.
		/// </summary>
		Calculation = 4,

		/// <summary>
		/// ClearArea object.
		/// </summary>
		ClearArea = 5,

		/// <summary>
		/// Group object.
		/// </summary>
		Group = 6,

		/// <summary>
		/// Hyperlink object.
		/// </summary>
		Hyperlink = 7,

		/// <summary>
		/// Image object.
		/// </summary>
		Image = 8,

		/// <summary>
		/// IncludeScreen object.
		/// </summary>
		IncludeScreen = 9,

		/// <summary>
		/// InlineImage object.
		/// </summary>
		InlineImage = 10,

		/// <summary>
		/// InlineReport object.
		/// </summary>
		InlineReport = 11,

		/// <summary>
		/// InlineSvg object.
		/// </summary>
		InlineSvg = 12,

		/// <summary>
		/// MultiSelect object.
		/// </summary>
		MultiSelect = 14,

		/// <summary>
		/// Parameter object.
		/// </summary>
		Parameter = 15,

		/// <summary>
		/// Tree object.
		/// </summary>
		Tree = 16
	}
}
