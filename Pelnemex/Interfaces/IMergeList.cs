/*
 * A list of IMergeInfo pairs that declares a CollectionChanged event for code that watches its
 * contents.
 */
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IMergeList : IList<IMergeInfo>
	{
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
