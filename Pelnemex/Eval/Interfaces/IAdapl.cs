/*
 * Declares one member only: a read-only IRecordStorage property.
 */
namespace Pelnemex.Eval.Interfaces
{
	public interface IAdapl
	{
		IRecordStorage RecordStorage { get; }
	}
}
