namespace Pelnemex.Interfaces
{
	public interface ISecurityInfo
	{
	}
}
