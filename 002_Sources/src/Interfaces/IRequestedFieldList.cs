namespace Pelnemex.Interfaces
{
	public interface IRequestedFieldList
	{
	}
}
