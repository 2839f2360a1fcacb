namespace Pelnemex.Interfaces
{
	public interface IPelnemexRecord
	{
		int Priref { get; set; }
	}
}
