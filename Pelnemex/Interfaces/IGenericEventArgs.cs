/*
 * Event argument that carries one read-only value of type T.
 */
namespace Pelnemex.Interfaces
{
	public interface IGenericEventArgs<T>
	{
		T Value { get; }
	}
}
