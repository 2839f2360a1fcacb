/*
 * A leaf condition on one field. Compare parses SearchValue as an invariant-culture number for
 * integer and numeric fields, and otherwise compares it as text.
 */
namespace Pelnemex.Interfaces
{
	public interface ISearchOnFieldLeaf
	{
		bool IsThesaurusSearch { get; }
		ISearchPage LinkedSearchPage { get; set; }
		Constants.SearchOperator Operator { get; set; }
		string SearchValue { get; }
		ISearchField TargetField { get; set; }
		object Value { get; set; }
	}
}
