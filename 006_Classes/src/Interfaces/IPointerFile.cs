namespace Pelnemex.Interfaces
{
	public interface IPointerFile
	{
		int Number { get; set; }
	}
}
