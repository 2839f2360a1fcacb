/*
 * A query parameter Value together with an integer Size.
 */
namespace Pelnemex.Interfaces
{
	public interface ISearchParameter
	{
		int Size { get; set; }
		object Value { get; set; }
	}
}
