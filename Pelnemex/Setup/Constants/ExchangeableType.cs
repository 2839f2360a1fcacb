namespace Pelnemex.Setup.Constants
{
    /// <summary>   
    /// <para>
    /// If Pelnemex Setup is a version previous to 3.1.9d we abort the user with a "Not Supported" message.
    /// </para>
    /// </summary>
    public enum ExchangeableType
    {
        /// <summary>
        /// Undefined, found no element_cnt.
        /// </summary>
        Undefined = (int)0,
        /// <summary>
        /// On correct version - Pelnemex Setup is now allowed to change the object and write back to file.
        /// </summary>
        Yes = (int)1,
        /// <summary>
        /// Not supported version - aborting the user.
        /// </summary>
        No = (int)2
    }
}
