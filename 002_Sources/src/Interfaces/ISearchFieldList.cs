namespace Pelnemex.Interfaces
{
	public interface ISearchFieldList
	{
	}
}
