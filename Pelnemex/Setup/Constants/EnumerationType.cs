namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// This gives information about <see cref="EnumerationMap"/> enumeration type.
    /// </summary>
	public enum EnumerationType
    {
        /// <summary>
        /// Not initialized.
        /// </summary>
        Undefined = (int)0,
        /// <summary>
        /// Static enumeration function.
        /// </summary>
        Static = (int)1,
        /// <summary>
        /// Dynamic enumeration function.
        /// </summary>
        Dynamic = (int)2
    } 
}
