/*
 * List of IEnumerationValueInfo items that adds nothing beyond IList.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IEnumerationValueCollection : IList<IEnumerationValueInfo>
	{
	}
}
