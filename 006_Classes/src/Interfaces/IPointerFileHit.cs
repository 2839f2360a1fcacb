namespace Pelnemex.Interfaces
{
	public interface IPointerFileHit
	{
		int Priref { get; set; }
	}
}
