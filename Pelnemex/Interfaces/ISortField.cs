/*
 * One sort key: a field or index definition, language, sequence, table and type, with flags for
 * linked and Priref keys. It renders itself as a JToken.
 */
using Newtonsoft.Json.Linq;
using Pelnemex.Constants;

namespace Pelnemex.Interfaces
{
	public interface ISortField
	{
		string Domain { get; }
		IFieldInfo FieldInfo { get; set; }
		IIndexInfo IndexInfo { get; set; }
		bool IsLinkedField { get; }
		bool IsPriref { get; }
		string Language { get; set; }
		string LinkRefTag { get; }
		SortSequence SortSequence { get; set; }
		string SortTable { get; set; }
		IndexType SortType { get; set; }
		JToken ToJSon();
	}
}
