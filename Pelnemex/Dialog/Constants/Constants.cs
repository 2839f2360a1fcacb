namespace Pelnemex.Dialog.Constants
{
    /// <summary>
    /// Enumeration for indicating type of cell content
    /// </summary>
    public enum ColumnType
    {
        /// <summary>
        /// Field is a String
        /// </summary>
        String,
        /// <summary>
        /// Field is a Int
        /// </summary>
        Int
    }

    /// <summary>
    /// Enumeration for walking the list
    /// </summary>
    public enum SearchDirection
    {
        /// <summary>
        /// Up
        /// </summary>
        Up = -1,

        /// <summary>
        /// Down
        /// </summary>
        Down = 1
    }
}
