/*
 * List of IDatasetInfo items that adds nothing beyond IList.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IDatasetCollection : IList<IDatasetInfo>
	{
	}
}
