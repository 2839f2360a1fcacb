/*
 * An editable list of IScanKey entries with no extra members.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IScanKeyList : IList<IScanKey>
	{
	}
}
