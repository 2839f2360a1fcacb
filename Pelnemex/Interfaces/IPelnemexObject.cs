/*
 * Declares an access list and an Access check whose nullable result allows a third answer besides
 * true and false.
 */
using Pelnemex.Constants;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexObject
	{
		IAccessInfoList AccessList { get; set; }
		bool? Access(string user, IEnumerable<string> groups, AccessType accessType);
	}
}
