/*
 * Empty interface that declares no members and serves only as a type.
 */
namespace Pelnemex.Interfaces
{
	public interface IKeyInfoEventArgs
	{
	}
}
