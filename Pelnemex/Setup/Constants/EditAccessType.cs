namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// <para>
    /// This is the <b>EditAccessType</b> enumeration. 
    /// It provides an enumeration for the Database class.
    /// </para>
    /// <para>
    /// This enum tells wether or not this Database is read/write or read-only.
    /// </para> 
    /// </summary>
    public enum EditAccessType
    {
        /// <summary>
        /// Read/Write access to this database
        /// </summary>
        ReadWrite = (int)0,

        /// <summary>
        /// Read-Only access to this database   
        /// </summary>
        ReadOnly = (int)1
    }
}
