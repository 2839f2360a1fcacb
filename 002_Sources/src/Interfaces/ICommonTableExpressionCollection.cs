namespace Pelnemex.Interfaces
{
	public interface ICommonTableExpressionCollection
	{
	}
}
