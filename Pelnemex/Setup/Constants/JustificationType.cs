namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// <para>
	/// This is the JustificationType enumeration. 
	/// It provides an enumeration of the different types of justification.
	/// </para>
	/// <seealso cref="FieldControl"/>
	/// </summary>
	public enum JustificationType
	{
		/// <summary>
		/// Do not justify
		/// </summary>
		None = (int) 0,

		/// <summary>
		/// Left justify.
		/// </summary>
		Left = (int) 1,

		/// <summary>
		/// Center justify.
		/// </summary>
		Center = (int) 2,

		/// <summary>
		/// Right justify.
		/// </summary>
		Right = (int) 3
	} 
}
