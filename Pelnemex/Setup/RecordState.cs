namespace Pelnemex.Setup
{
    /// <summary>
    /// Editing state of a record. Valid is 0, so it is the default value of this enum.
    /// </summary>
    public enum RecordState
    {
        /// <summary>
        /// Everything is OK
        /// </summary>
        Valid = (int)0,

        /// <summary>
        /// There are errors in the Record - normally give a messagebox upon QuitObject, SaveAs and Apply
        /// </summary>
        Invalid = (int)1,

        /// <summary>
        /// This is the Deleted Record State. 
        /// The record has been deleted from the Database, but not applied to the database so it can be undone
        /// </summary>
        Deleted = (int)2,

        /// <summary>
        /// This is the Incomplete Record State. It is a new unapplied record, where you have pressed Esc
        /// </summary>
        Incomplete = (int)3
    }
}
