/*
 * Empty interface that declares no members and acts only as a type.
 */
namespace Pelnemex.Interfaces
{
	public interface IContent
	{
	}
}
