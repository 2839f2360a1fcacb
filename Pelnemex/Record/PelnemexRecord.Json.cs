using System.Collections.Generic;
using Newtonsoft.Json;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  public partial class PelnemexRecord
  {
    /// <summary>
    /// Creates the JSON of the record: its XML element (<see cref="ToXml(IRequestedFieldList, IEnumerable{string}, PelnemexXmlType)"/>)
    /// as a JSON object, attributes as "@name" properties and repeated elements as arrays.
    /// </summary>
    private string ToJSon(IRequestedFieldList requestedFields, IEnumerable<string> fields, PelnemexXmlType xmlType)
    {
      // Passing true omits the root object, so the JSON holds the record element's content rather
      // than a property named after the element. Formatting.None writes it without indentation.
      return JsonConvert.SerializeXNode(ToXml(requestedFields, fields, xmlType), Formatting.None, true);
    }

    /// <summary>
    /// Creates the JSON of a record without a database definition from <see cref="ToXmlWithoutDatabaseInfo"/>.
    /// </summary>
    private string ToJSonWithoutDatabaseInfo(IEnumerable<string> requestedFields)
    {
      // Same conversion, for the element built from the tags alone.
      return JsonConvert.SerializeXNode(ToXmlWithoutDatabaseInfo(requestedFields), Formatting.None, true);
    }
  }
}
