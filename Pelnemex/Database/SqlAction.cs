#region Using directives


#endregion

namespace Pelnemex.Database
{
    /// <summary>
    /// The form of action required by a database entry.
    /// </summary>
    public enum SqlAction
    {
        /// <summary>
        /// Replace all entries for this record met with a copy of the one supplied.
        /// </summary>
        Copy,

        /// <summary>
        /// Remove all entries for this record.
        /// </summary>
        Delete,

        /// <summary>
        /// Create an entry for this new record.
        /// </summary>
        Create,
    }
}
