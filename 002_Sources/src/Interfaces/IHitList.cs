namespace Pelnemex.Interfaces
{
	public interface IHitList
	{
	}
}
