/*
 * Names a field to search, with its definition and language, and renders itself as a JObject.
 */
using Newtonsoft.Json.Linq;

namespace Pelnemex.Interfaces
{
	public interface ISearchField
	{
		IFieldInfo FieldInfo { get; set; }
		string FieldName { get; set; }
		JObject ToJSon();
		string Language { get; set; }
	}
}
