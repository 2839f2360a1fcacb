namespace Pelnemex.SystemUtils.Security
{
    /// <summary>
    /// Serves as a generic wrapper for various CryptographyAdapter implementations.
    /// </summary>
    public abstract class CryptographyAdapter
    {
        /// <summary>
        /// The hash algorithm and output length are left to each implementation.
        /// </summary>
        public abstract byte[] ComputeHash(byte[] myPasswordInBytes);
    }
}
