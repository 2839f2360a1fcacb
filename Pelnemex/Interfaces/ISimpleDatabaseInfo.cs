/*
 * The smallest read-only view of a database, which holds only its BaseName.
 */
namespace Pelnemex.Interfaces
{
	public interface ISimpleDatabaseInfo
	{
		string BaseName { get; }
	}
}
