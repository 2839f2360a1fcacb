namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// <para>
    /// This is the DatabaseType enumeration.
    /// </para>
    /// Determines if this database is a Normal Database or activated by Shell/Command  
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Norman Database
        /// </summary>
        NormalDatabase = 1,

        /// <summary>
        /// Shell
        /// </summary>
        ShellCommand = 2,

        /// <summary>
        /// Adapl document.
        /// </summary>
        AdaplCommand = 3,
    }
}
