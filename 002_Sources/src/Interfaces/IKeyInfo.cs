namespace Pelnemex.Interfaces
{
	public interface IKeyInfo
	{
	}
}
