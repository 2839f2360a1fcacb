namespace Pelnemex.Interfaces
{
	public interface ISearchNode
	{
	}
}
