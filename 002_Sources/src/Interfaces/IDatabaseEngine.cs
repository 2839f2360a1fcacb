namespace Pelnemex.Interfaces
{
	public interface IDatabaseEngine
	{
	}
}
