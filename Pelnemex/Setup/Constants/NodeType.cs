namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Type of a node in a CBF index tree.
	/// </summary>
	public enum NodeType
	{
		/// <summary>
		/// End node: its leafs hold the keys.
		/// </summary>
		End = 0,

		/// <summary>
		/// Intermediate node: its leafs point at the nodes below it.
		/// </summary>
		Intermediate = 1
	}
}
