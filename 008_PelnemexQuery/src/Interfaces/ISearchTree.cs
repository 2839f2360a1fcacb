namespace Pelnemex.Interfaces
{
	public interface ISearchTree
	{
	}
}
