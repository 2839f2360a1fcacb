namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Validation of a screen field.
	/// </summary>
	public enum ScreenValidationType
	{
		/// <summary>
		/// No validation.
		/// </summary>
		None = 0,

		/// <summary>
		/// The field may not be empty.
		/// </summary>
		NotEmpty = 4,

		/// <summary>
		/// An ADAPL procedure validates the field.
		/// </summary>
		Adapl = 1,

		/// <summary>
		/// An ADAPL procedure runs before the field is edited.
		/// </summary>
		BeforeEditAdapl = 2,

		/// <summary>
		/// An ADAPL procedure runs after the field is edited.
		/// </summary>
		AfterEditAdapl = 3
	}
}
