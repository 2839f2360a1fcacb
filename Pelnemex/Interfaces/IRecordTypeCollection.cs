/*
 * A read-only sequence of IRecordTypeInfo entries; it can be enumerated but not changed.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IRecordTypeCollection : IEnumerable<IRecordTypeInfo>
	{
	}
}
