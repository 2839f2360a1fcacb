/*
 * Declares a named entry holding a settable record, int hit list and path, plus GetFirst/GetNext
 * methods.
 */
using System.Collections.Generic;
using Pelnemex.Interfaces;

namespace Pelnemex.Eval.Interfaces
{
	public interface IFacsEntry
	{
		IList<int> HitList { get; set; }
		int Priref { get; }
		IPelnemexRecord Record { get; set; }

		int GetFirst();
		int GetNext();

		string FdName { get; }

		string Path { get; set; }
	}
}
