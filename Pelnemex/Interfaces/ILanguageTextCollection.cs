/*
 * List of language texts, testable and readable by LanguageType; Texts.GetText calls HasLanguage
 * before GetText.
 */
using Pelnemex.Constants;
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ILanguageTextCollection : IList<ILanguageText>
	{
		string GetText(LanguageType language);
		bool HasLanguage(LanguageType language);
	}
}
