/*
 * Read-only user details: the name, the current role and the groups.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ISecurityInfo
	{
		string UserName { get; }
		string CurrentRole { get; }
		IEnumerable<string> Groups { get; }
	}
}
