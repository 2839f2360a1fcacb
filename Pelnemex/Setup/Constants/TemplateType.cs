namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Template of a job.
	/// </summary>
	public enum TemplateType
	{
		/// <summary>
		/// No template.
		/// </summary>
		None = 0
	}
}
