/*
 * Language tag entry that exposes only a settable Tag.
 */
namespace Pelnemex.Interfaces
{
	public interface ILanguageTagInfo
	{
		string Tag { get; set; }
	}
}
