namespace Pelnemex.Database
{
    /// <summary>
    /// The journal types of a database definition (its <c>JournalType</c>).
    /// </summary>
    public static class JournalType
    {
        /// <summary>
        /// The database keeps no journal.
        /// </summary>
        public const int None = 0;
    }
}
