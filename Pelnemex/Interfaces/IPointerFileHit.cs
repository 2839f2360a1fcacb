/*
 * One hit: a Priref and an XElement of metadata.
 */
using System.Xml.Linq;

namespace Pelnemex.Interfaces
{
	public interface IPointerFileHit
	{
		int Priref { get; set; }
		XElement MetaData { get; set; }
	}
}
