namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// Tells which type of Adapl this file is.
    /// </summary>
    public enum AdaplTypeEnum
    {
        /// <summary>
        /// 16 bit Adapl es6_16.exe.
        /// </summary>
        Code16Bit = 16,
        /// <summary>
        /// 31 bit Adapl es6_31.exe.
        /// </summary>
        Code32Bit = 32
    }
}
