namespace Pelnemex.Interfaces
{
	public interface ISearchOnFieldLeaf
	{
	}
}
