namespace Pelnemex.Interfaces
{
	public interface ISearchPage
	{
	}
}
