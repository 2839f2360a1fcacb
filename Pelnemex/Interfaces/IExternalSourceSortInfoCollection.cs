/*
 * List of IExternalSourceSortInfo items that adds nothing beyond IList.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IExternalSourceSortInfoCollection : IList<IExternalSourceSortInfo>
	{
	}
}
