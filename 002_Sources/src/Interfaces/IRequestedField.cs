namespace Pelnemex.Interfaces
{
	public interface IRequestedField
	{
	}
}
