namespace Pelnemex.Setup.Constants
{
    /// <summary>   
    /// This gives information about <see cref="EnumerationMap"/> sort order type.
    /// </summary>
    public enum EnumerationSortOrderType
    {
        /// <summary>
        /// Not initialized.
        /// </summary>
        Unsorted = 0,
        /// <summary>
        /// Ascending order.
        /// </summary>
        Ascending = 1,
        /// <summary>
        /// Descending order.
        /// </summary>
        Descending = 2
    }
}
