/*
 * A named record type whose Tags is a HashSet, so each tag appears there at most once.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IRecordTypeInfo
	{
		void AddTag(string tag);
		string Name { get; set; }
		HashSet<string> Tags { get; }
	}
}
