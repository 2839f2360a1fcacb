/*
 * Contract that exposes only a settable string Id.
 */
namespace Pelnemex.Interfaces
{
	public interface IConnectEntities
	{
		string Id { get; set; }
	}
}
