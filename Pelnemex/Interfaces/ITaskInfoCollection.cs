/*
 * An editable list of ITaskInfo entries with no extra members.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ITaskInfoCollection : IList<ITaskInfo>
	{
	}
}
