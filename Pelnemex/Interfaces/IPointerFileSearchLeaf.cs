/*
 * Pairs a database description with a pointer file Number.
 */
namespace Pelnemex.Interfaces
{
	public interface IPointerFileSearchLeaf
	{
		IPelnemexDatabaseInfo DatabaseInfo { get; set; }
		int Number { get; set; }
	}
}
