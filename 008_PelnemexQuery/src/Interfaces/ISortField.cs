namespace Pelnemex.Interfaces
{
	public interface ISortField
	{
	}
}
