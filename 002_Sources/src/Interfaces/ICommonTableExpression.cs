namespace Pelnemex.Interfaces
{
	public interface ICommonTableExpression
	{
	}
}
