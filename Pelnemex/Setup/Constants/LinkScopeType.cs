namespace Pelnemex.Setup.Constants
{
    /// <summary>   
    /// <para>
    /// This is the <b>LinkScopeType</b> enum. 
    /// Indicates the scope of a LinkFileInfo. It can either be at the Database or the Database Branch.
    /// </para>
    /// </summary>
    public enum LinkScopeType
    {
        /// <summary>
        /// Never initialized yet
        /// </summary>
        Undefined = (int)0,

        /// <summary>
        /// Database
        /// </summary>
        Database = (int)1,

        /// <summary>
        /// Database branch   
        /// </summary>
        Dataset = (int)2
    }
}
