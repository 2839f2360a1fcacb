namespace Pelnemex.Interfaces
{
	public interface IPelnemexRecordList
	{
	}
}
