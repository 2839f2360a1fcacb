/*
 * A Key with a Priref, named extra string arrays, and a settable list of narrower keys that forms
 * a tree.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IScanKey
	{
		IDictionary<string, string[]> AdditionalData { get; set; }
		string Key { get; }
		IList<IScanKey> Narrowers { get; set; }
		int Priref { get; }
	}
}
