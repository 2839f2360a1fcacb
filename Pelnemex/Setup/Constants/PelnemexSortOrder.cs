/*
 * Two sort directions, with ascending stored as 0 and descending as 1.
 */
namespace Pelnemex.Setup.Constants
{
    public enum PelnemexSortOrder
    {
        Ascending = 0,
        Descending = 1
    }
}
