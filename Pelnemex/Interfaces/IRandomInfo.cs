/*
 * Holds an integer Sample and renders itself as a Json.NET JProperty.
 */
using Newtonsoft.Json.Linq;

namespace Pelnemex.Interfaces
{
	public interface IRandomInfo
	{
		int Sample { get; set; }
		JProperty ToJSon();
	}
}
