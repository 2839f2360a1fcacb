/*
 * Pairs a Source string with a Destination string; both can be read and set.
 */
namespace Pelnemex.Interfaces
{
	public interface IMergeInfo
	{
		string Destination { get; set; }
		string Source { get; set; }
	}
}
