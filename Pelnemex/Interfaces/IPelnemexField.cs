/*
 * One field occurrence that holds either a single value or one nested IPelnemexField per language
 * code, with creation and modification stamps. Because each language value is itself an
 * IPelnemexField, the same members read and stamp it. ToFieldAttributes flattens an occurrence
 * into attributes for output.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexField
	{
		IPelnemexField Clone();
		DateTime Creation { get; set; }
		string CreationUser { get; set; }
		string Data { get; set; }
		string GetData(string language);
		/// <summary>
		/// In PelnemexField the index follows the dictionary's enumeration order, and adding or
		/// removing languages may change that order.
		/// </summary>
		KeyValuePair<string, IPelnemexField> GetLanguage(int index);
		bool Invariant { get; set; }
		bool IsInherited { get; set; }
		bool IsMultiLingual { get; }
		int LanguageCount { get; }
		DateTime Modification { get; set; }
		string ModificationUser { get; set; }
		Dictionary<string, IPelnemexField> MultiLingualData { get; set; }
		bool Resolved { get; set; }
		void SetData(string language, bool invariant, string value);
		IEnumerable<IPelnemexFieldAttribute> ToFieldAttributes(string tag, int occ);
	}
}
