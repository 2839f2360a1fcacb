namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// How the owner of a record is determined.
	/// </summary>
	public enum RecordOwnerType
	{
		/// <summary>
		/// No owner.
		/// </summary>
		None = 0
	}
}
