namespace Pelnemex.Interfaces
{
	public interface IRandomInfo
	{
	}
}
