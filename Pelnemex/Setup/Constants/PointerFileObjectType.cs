namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Type of an object in a pointer file.
	/// </summary>
	public enum PointerFileObjectType
	{
		/// <summary>
		/// End of the objects.
		/// </summary>
		VoidObject = -1,

		/// <summary>
		/// The header of the pointer file.
		/// </summary>
		Header = 0,

		/// <summary>
		/// A hit (record number).
		/// </summary>
		Hit = 1,

		/// <summary>
		/// A role with access to the pointer file.
		/// </summary>
		Role = 205,

		/// <summary>
		/// An e-mail address to deliver the pointer file to.
		/// </summary>
		Email = 3
	}
}
