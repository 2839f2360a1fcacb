/*
 * A record: a number, its database, and tagged fields that repeat by occurrence and may hold one
 * value per language. Values are read and set through the indexers or through GetField and
 * SetField. Per-tag helpers count, find, insert, sort and total the occurrences. A record can be
 * matched against search trees, rendered as XML or JSON, written and deleted, and enumerating it
 * yields field attributes.
 */
using Pelnemex.Constants;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexRecord : IEnumerable<IPelnemexFieldAttribute>
	{
		string this[string tag] { get; set; }
		string this[string tag, int occ] { get; set; }
		string this[string tag, int occ, string lang] { get; set; }
		string this[string tag, string lang] { get; set; }
		IEnumerable<IPelnemexFieldAttribute> Select(string tag);
		/// <summary>
		/// RecordCache.UpdateRecord combines this number with the database FileName to drop a
		/// cached copy, so the number must be set before that call.
		/// </summary>
		int Priref { get; set; }
		int AddUniqueValue(string tag, object data);
		void AppendValue(string tag, object data);
		IPelnemexRecord Copy();
		DateTime Creation { get; set; }
		IPelnemexDatabaseInfo DatabaseInfo { get; set; }
		void Delete(string tag);
		void Delete();
		bool Delete(bool executeAdapl);
		void Delete(string tag, int occ);
		int DeleteValue(string tag, object value);
		string GetField(string tag);
		/// <summary>
		/// For a condition on a field of the same group, IncludeField compares this result with the
		/// leaf's SearchValue using ordinal string equality.
		/// </summary>
		string GetField(string tag, int occ);
		string GetField(string tag, int occ, string lang);
		double LinkResolveTime { get; set; }
		void Lock();
		bool MatchExact(ISearchOnFieldLeaf searchOnField);
		DateTime Modification { get; set; }
		void Null(string tag, int occ);
		int RepCount(string tag);
		int RepCount(string tag, string language);
		int RepCountEx(string tag);
		/// <summary>
		/// IncludeField counts a result above zero as a hit, which matches occurrences being
		/// counted from 1.
		/// </summary>
		int RepFind(string tag, object searchValue);
		int RepFind(string tag, int startOcc, object searchValue, int options);
		void RepIns(string tag, int occ, string data);
		int RepInsGrouped(string tag, int occ, string data);
		bool RunAdapl(string adaplName, ReasonCodes reasonCode);
		bool Selected { get; set; }
		void SetField(string tag, string data, bool isInherited = false);
		void SetField(string tag, int occ, string value, bool isInherited = false);
		void SetField(string tag, int occ, string lang, string value, bool invariant = false, bool isInherited = false);
		Dictionary<string, List<IPelnemexField>> Tags { get; }
		string ToGroupedJSon(IRequestedFieldList requestedFields, IEnumerable<string> fields);
		XElement ToGroupedXml(IRequestedFieldList requestedFields, IEnumerable<string> fields);
		string ToUnstructuredJSon(IRequestedFieldList requestedFields, IEnumerable<string> fields);
		XElement ToUnstructuredXml(IRequestedFieldList requestedFields, IEnumerable<string> fields);
		/// <summary>
		/// Unless told otherwise, Write runs the named routine, because the flag defaults to true.
		/// </summary>
		bool Write(bool executeAdapl = true);
		string Xml { get; }
		void AddDomain(IFieldInfo fieldInfo, int occ, string domain);
		IPelnemexField GetPelnemexField(string tag, int occ);
		bool Match(ISearchPage searchPage);
		bool MatchSequential(ISearchPage searchPage);
		RecordProcessingOptions ProcessingOptions { get; set; }
		void Clear();
		/// <summary>
		/// RepMax, RepMin and RepSum each reduce all occurrences of one tag to a double.
		/// </summary>
		double RepMax(string tag);
		double RepMin(string tag);
		void RepSort(string tag, int mode);
		double RepSum(string tag);
	}
}
