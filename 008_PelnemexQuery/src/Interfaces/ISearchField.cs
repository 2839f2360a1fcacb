namespace Pelnemex.Interfaces
{
	public interface ISearchField
	{
	}
}
