/*
 * An editable list of ILinkControlNode items that also declares an AddNode method.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ILinkControlNodeCollection : IList<ILinkControlNode>
	{
		void AddNode(ILinkControlNode linkControlNode);
	}
}
