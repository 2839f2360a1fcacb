namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Repeatability of a screen field.
	/// </summary>
	public enum RepeatabilityType
	{
		/// <summary>
		/// Not repeatable.
		/// </summary>
		NotRepeatable = 0
	}
}
