/*
 * Index tag that exposes only a settable Text.
 */
namespace Pelnemex.Interfaces
{
	public interface IIndexTag
	{
		string Text { get; set; }
	}
}
