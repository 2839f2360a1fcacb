namespace Pelnemex.Interfaces
{
	public interface IPelnemexXDocumentReader
	{
	}
}
