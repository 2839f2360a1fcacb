/*
 * Set of common table expressions that can be added without a name, from SQL or under a name,
 * removed by name or cleared, and exposes a SqlStatement string.
 */
namespace Pelnemex.Interfaces
{
	public interface ICommonTableExpressionCollection
	{
		ICommonTableExpression Add();
		ICommonTableExpression Add(string sql);
		ICommonTableExpression AddNamedExpression(string name, string statement);
		void Clear();
		int Count { get; }
		void RemoveNamedExpression(string name);
		string SqlStatement { get; }
	}
}
