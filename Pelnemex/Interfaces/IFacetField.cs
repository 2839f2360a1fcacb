/*
 * Facet field that exposes only a read-only int Limit.
 */
namespace Pelnemex.Interfaces
{
	public interface IFacetField
	{
		int Limit { get; }
	}
}
