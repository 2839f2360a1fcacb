/*
 * An editable list of ITagInfo entries with no extra members.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ITagInfoList : IList<ITagInfo>
	{
	}
}
