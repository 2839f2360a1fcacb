/*
 * An XDocument subclass that adds no members, so it behaves exactly as its base.
 */
#region Using directives

using System.Xml.Linq;

#endregion

namespace Pelnemex.Query {
    public class QueryMapping : XDocument {
    }
}
