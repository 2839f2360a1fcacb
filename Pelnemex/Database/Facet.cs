using System.Collections.Generic;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Telrarex.Normalization;

namespace Pelnemex.Database
{
    /// <summary>
    /// A facet is a string within an indexwith the number of priref that has this string in its index
    /// </summary>
    public class Facet: IFacet
    {
        /// <summary>
        /// Term
        /// </summary>
        public string Term { get; set; }

        /// <summary>
        /// Number of hits
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Example: Term "Paris" with Count 12 gives "Paris (12)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Term, Count);
        }
    }

    /// <summary>
    /// A facetlist consists of a list of facets
    /// </summary>
    public class FacetList : List<Facet>
    {
    }

    /// <summary>
    /// Facet result consists of a facetlist and its counters
    /// </summary>
    public class FacetResult
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FacetResult()
        {
            // Facets starts as an empty list, so readers can enumerate it without a null check
            // unless a caller assigns null.
            Facets = new FacetList();
        }

        /// <summary>
        /// Facetlist returned by GetFacetsQuery and DecodeFacetsQuery
        /// </summary>
        public FacetList Facets { get; set; }

        /// <summary>
        /// Number of hits processed by the query
        /// </summary>
        public int Hits { get; set; }

        /// <summary>
        /// Estimated number of facets ahead of the returned facetlist
        /// </summary>
        public int Forward { get; set; }

        /// <summary>
        /// Estimated number of facets behind of the returned facetlist
        /// </summary>
        public int Backward { get; set; }
    }
}
