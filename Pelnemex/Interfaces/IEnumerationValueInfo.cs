/*
 * Enumeration value with a NeutralValue, per-language texts, access and record type role lists and
 * a change delegate. A language value can be read by int, LanguageType or CultureInfo, but set
 * only by LanguageType or CultureInfo. One LanguageType setter adds a skipEmpty flag, and
 * descriptions are read by LanguageType or CultureInfo.
 */
using Pelnemex.Constants;
using Pelnemex.Setup.Delegates;
using System.Globalization;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IEnumerationValueInfo
	{
		IAccessInfoList AccessList { get; set; }
		void AddText(string text);
		string GetLanguageValue(int language);
		string GetLanguageValue(LanguageType language);
		string GetLanguageValue(CultureInfo cultureInfo);
		string NeutralValue { get; set; }
		ObjectChangedDelegate ObjectChanged { get; set; }
		void Reader(BinaryReader binaryReader, CharacterSet characterSet);
		IAccessInfoList RecordTypeRoles { get; }
		void SetLanguageValue(LanguageType language, string languageValue);
		void SetLanguageValue(CultureInfo cultureInfo, string languageValue);
		void SetLanguageValue(LanguageType language, string languageValue, bool skipEmpty);
		ILanguageTextCollection TextList { get; set; }
		string GetDescription(LanguageType language);
		string GetDescription(CultureInfo cultureInfo);
	}
}
