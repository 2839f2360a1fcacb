namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// <para>
    /// This is the EncryptionType enumeration. 
    /// It provides an enumeration for various relationship classes.
    /// </para>
    /// We can create files with different types of encryption among others
    /// </summary>
    public enum EncryptionType
    {
        /// <summary>
        /// None at all
        /// </summary>
        None = (int)0,

        /// <summary>
        /// Basic Encryption
        /// </summary>
        Basic = (int)1
    }
}
