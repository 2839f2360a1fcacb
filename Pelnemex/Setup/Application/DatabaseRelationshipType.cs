namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// Direction of a database relationship.
    /// </summary>
    public enum DatabaseRelationshipType
    {
        /// <summary>
        /// Normal relationship.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Reverse relationship.
        /// </summary>
        Reverse = 1
    }
}
