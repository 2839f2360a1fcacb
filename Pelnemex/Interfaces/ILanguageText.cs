/*
 * Text paired with the LanguageType it is written in.
 */
using Pelnemex.Constants;

namespace Pelnemex.Interfaces
{
	public interface ILanguageText
	{
		LanguageType Language { get; set; }
		string Text { get; set; }
	}
}
