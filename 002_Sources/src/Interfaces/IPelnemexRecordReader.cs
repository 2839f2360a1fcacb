namespace Pelnemex.Interfaces
{
	public interface IPelnemexRecordReader
	{
	}
}
