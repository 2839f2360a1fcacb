namespace Pelnemex.Setup.ImportJob
{
	/// <summary>
	/// How an import mapping updates the occurrences of an existing field.
	/// </summary>
	public enum MappingUpdateOptions
	{
		/// <summary>
		/// The imported data replaces the occurrences.
		/// </summary>
		Replace = 0,

		/// <summary>
		/// The imported data is added as new occurrences.
		/// </summary>
		Append = 1
	}
}
