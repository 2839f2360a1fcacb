namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// <para>
    /// This is the <b>ClearUpdateRecord</b> enumeration. 
    /// It provides an enumeration for the DatabaseRelationship classes.
    /// It tells how far to clear the update record.
    /// </para>
    /// </summary>
    public enum ClearUpdateRecord
    {
        /// <summary>
        /// Do not clear at all
        /// </summary>
        No = (int)0,

        /// <summary>
        /// Clear ALL Fields
        /// </summary>
        AllFields = (int)1,

        /// <summary>
        /// Clear only the fields Mapped
        /// </summary>
        MappedFields = (int)2
    }
}
