namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// <para>
	/// This is the <b>DeletedRecordHandling</b> enumeration. 
	/// It provides an enumeration for the DatabaseRelationship classes.
	/// </para>
	/// Tells how Deleted Records are treated.
	/// </summary>
	public enum DeletedRecordHandling
	{
		/// <summary>
		/// Not handled
		/// </summary>
		No				= (int)0,

		/// <summary>
		/// Deleted records are allowed
		/// </summary>
		Persistent		= (int)1,

		/// <summary>
		/// Deleted records are automaticly deleted
		/// </summary>
		Transient	= (int)2
	}
}
