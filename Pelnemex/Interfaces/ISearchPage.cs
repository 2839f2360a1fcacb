/*
 * A search tree element that IncludeField casts to ISearchNode or ISearchOnFieldLeaf, treating any
 * other element as no match.
 */
using Newtonsoft.Json.Linq;

namespace Pelnemex.Interfaces
{
	public interface ISearchPage
	{
		bool IsRoot { get; set; }
		JProperty ToJSon();
	}
}
