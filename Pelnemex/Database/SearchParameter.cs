/*
 * Holds a parameter value and its size; both are freely settable.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    public class SearchParameter : ISearchParameter
    {
        public object Value { get; set; }
        public int Size { get; set; }
    }
}
