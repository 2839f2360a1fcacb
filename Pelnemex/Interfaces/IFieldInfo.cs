/*
 * Definition of a database field: tag and name, type, group, length, repetition, sort order and
 * formatting, with per-language texts, enumeration values, indexes, access lists, link settings
 * and automatic numbering. It points back to its IPelnemexDatabaseInfo and, for a linked field,
 * exposes the linked database, its path and field. Definitions are read from and written to binary
 * streams in a character set, and ObjectChanged holds a delegate for changes.
 */
using Pelnemex.Constants;
using Pelnemex.Setup.Delegates;
using System.Globalization;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IFieldInfo : IPelnemexObject
	{
		IAccessInfoList AccessList { get; set; }
		/// <summary>
		/// Each Add…Text method takes one string; DefaultsList, RelationTextList,
		/// ReverseRelationTextList, ScreenLabelTextList and TextList are the text lists with
		/// matching names.
		/// </summary>
		void AddDefaultsText(string text);
		void AddMethodText(string text);
		void AddRelationText(string text);
		void AddReverseRelationText(string text);
		void AddScreenLabelText(string text);
		void AddText(string text);
		/// <summary>
		/// Automatic numbering is set by this moment, the start value, increment, format string and
		/// start and end strings; AutomaticNumber maps a number string to a string.
		/// </summary>
		AutomaticNumberAssignmentMomentType AutoNumberCalculateMoment { get; set; }
		object Clone();
		IPelnemexDatabaseInfo DatabaseInfo { get; set; }
		DefaultType DefaultType { get; set; }
		string DetailScreen { get; set; }
		IEnumerationValueCollection EnumerationValueList { get; set; }
		IExternalSourceCollection ExternalSourceList { get; }
		string GetDescription(LanguageType language);
		string GetDescription(CultureInfo cultureInfo);
		/// <summary>
		/// Format.Parse compares this with a group name to decide whether a %tag% takes the given
		/// occurrence or the first.
		/// </summary>
		string GroupName { get; set; }
		bool HasWriteBackFields { get; }
		IIndexCollection IndexList { get; }
		string InvariantName { get; set; }
		bool IsEnumeration { get; set; }
		bool IsLinked { get; set; }
		bool IsMultiLingual { get; set; }
		ILanguageTagCollection LanguageTagList { get; set; }
		int Length { get; set; }
		string LinkIndexTag { get; set; }
		string LinkRefTag { get; set; }
		IPelnemexDatabaseInfo LinkedDatabaseInfo { get; }
		string LinkedDatabasePath { get; }
		IMergeList MergeListList { get; set; }
		IMergeList MergeTagList { get; }
		string Name { get; set; }
		ObjectChangedDelegate ObjectChanged { get; set; }
		IIndexInfo PreferredIndex { get; }
		void Reader(BinaryReader binaryReader, CharacterSet characterSet);
		IAccessInfoList RecordTypeRoles { get; set; }
		string RelationFormatString { get; set; }
		ILanguageTextCollection RelationTextList { get; set; }
		bool Repeated { get; set; }
		ILanguageTextCollection ReverseRelationTextList { get; set; }
		string Tag { get; set; }
		ILanguageTextCollection TextList { get; set; }
		FieldTypeEnum Type { get; set; }
		void Validate();
		IMergeList WriteBackTagList { get; }
		void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);
		bool IsInheritable { get; set; }
		bool IsLinkRef { get; }
		string AutoNumberEndString { get; set; }
		string AutoNumberStartString { get; set; }
		bool BroaderSearchPossible { get; }
		string ContextTag { get; set; }
		bool EquivalentSearchPossible { get; }
		IEnumerationValueInfo FindEnumerationValue(string value);
		bool Indexed { get; }
		bool IsDate { get; }
		bool IsMergedField { get; }
		string LinkDomainName { get; set; }
		string LinkDomainTag { get; set; }
		IFieldInfo LinkFieldInfo { get; }
		string LinkReverseTag { get; set; }
		IIndexInfo MergedIndex { get; }
		bool MultiOccurrenceLink { get; set; }
		bool NarrowerSearchPossible { get; }
		bool PseudonymSearchPossible { get; }
		bool RelatedSearchPossible { get; }
		ILanguageTextCollection ScreenLabelTextList { get; }
		SortOrderType SortOrder { get; set; }
		string AutoNumberFormatString { get; set; }
		int AutoNumberIncrement { get; set; }
		int AutoNumberStartValue { get; set; }
		string AutomaticNumber(string number);
		ILanguageTextCollection DefaultsList { get; }
		string FormatString { get; set; }
		string RetrievalPath { get; set; }
		string ThumbnailRetrievalPath { get; set; }
	}
}
