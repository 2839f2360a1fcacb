/*
 * Declares no members, so implementing types are told apart by this type alone.
 */
namespace Pelnemex.Interfaces
{
	public interface IOrphansRemovedEventArgs
	{
	}
}
