/*
 * A list of integers whose Limit returns another IPrirefList from a start and a limit.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IPrirefList : IList<int>
	{
		IPrirefList Limit(int startFrom, int limit);
	}
}
