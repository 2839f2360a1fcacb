namespace Pelnemex.Interfaces
{
	public interface IPelnemexSqlStatement
	{
	}
}
