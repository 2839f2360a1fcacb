namespace Pelnemex.Interfaces
{
	public interface IPrirefList
	{
	}
}
