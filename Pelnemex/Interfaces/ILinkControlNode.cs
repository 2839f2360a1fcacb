/*
 * Tree node holding a Guid ID, a parent Guid and child nodes.
 */
using System;

namespace Pelnemex.Interfaces
{
	public interface ILinkControlNode
	{
		Guid ID { get; set; }
		ILinkControlNodeCollection Nodes { get; set; }
		Guid ParentId { get; set; }
	}
}
