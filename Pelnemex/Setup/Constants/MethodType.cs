namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Type of a method of a data source.
	/// </summary>
	public enum MethodType
	{
		/// <summary>
		/// Search on an index.
		/// </summary>
		NormalMethod = 0
	}
}
