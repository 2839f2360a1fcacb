/*
 * A search with its Root element, its sort fields, separate lists of exact and sequential leaf
 * conditions, and WhenFields names.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ISearchTree
	{
		List<ISearchOnFieldLeaf> ExactFields { get; }
		ISearchPage Root { get; set; }
		List<ISearchOnFieldLeaf> SequentialFields { get; }
		ISortFieldList SortFields { get; set; }
		List<string> WhenFields { get; }
	}
}
