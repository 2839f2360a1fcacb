namespace Pelnemex.Interfaces
{
	public interface IPelnemexField
	{
	}
}
