namespace Pelnemex.Interfaces
{
	/// <summary>
	/// Declares no members, so implementing types are told apart by this type alone.
	/// </summary>
	public interface IUserRole
	{
	}
}
