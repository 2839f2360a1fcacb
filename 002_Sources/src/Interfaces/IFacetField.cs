namespace Pelnemex.Interfaces
{
	public interface IFacetField
	{
	}
}
