/*
 * An enumerable list of records with index access, AddRecord and a settable Hits count.
 */
using System.Collections;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexRecordList : IEnumerable
	{
		IPelnemexRecord this[int i] { get; }
		void AddRecord(IPelnemexRecord record);
		int Hits { get; set; }
	}
}
