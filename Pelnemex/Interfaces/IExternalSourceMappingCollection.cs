/*
 * List of IExternalSourceMapping items that adds nothing beyond IList.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IExternalSourceMappingCollection : IList<IExternalSourceMapping>
	{
	}
}
