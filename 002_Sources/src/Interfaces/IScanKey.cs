namespace Pelnemex.Interfaces
{
	public interface IScanKey
	{
	}
}
