namespace Pelnemex.Interfaces
{
	public interface ISearchParameter
	{
	}
}
