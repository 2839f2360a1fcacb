/*
 * An inner node of a search tree; IncludeField reads Not as "Lhs and not Rhs".
 */
using Pelnemex.Constants;

namespace Pelnemex.Interfaces
{
	public interface ISearchNode
	{
		BooleanOperator BooleanOperator { get; }
		ISearchPage Lhs { get; }
		ISearchPage Rhs { get; }
	}
}
