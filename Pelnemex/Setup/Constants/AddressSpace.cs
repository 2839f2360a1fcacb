namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// Values equal the address width in bits, 32 or 64.
    /// </summary>
    public enum AddressSpace
    {
        /// <summary>
        /// 32 bit address space of es6_31.exe.
        /// </summary>
        Int32 = 32,

        /// <summary>
        /// 64 bit address space of es6_64.exe.
        /// </summary>
        Int64 = 64
    }
}
