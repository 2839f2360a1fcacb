/*
 * Named SQL text whose Name is read-only and whose Sql can be replaced.
 */
namespace Pelnemex.Interfaces
{
	public interface ICommonTableExpression
	{
		string Name { get; }
		string Sql { get; set; }
	}
}
