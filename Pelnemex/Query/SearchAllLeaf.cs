/*
 * Leaf matching every record: its text is "all" wrapped in any set functions, and its JSON is
 * {"operator": "All"}.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

namespace Pelnemex.Query {
    public class SearchAllLeaf : SearchLeaf {
        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        public override string ToString() {
            return SearchFunction("all");
        }

        public override JProperty ToJSon() {
            return new JProperty("leaf", new JObject {
                ["operator"] = "All"
            });
        }
    }
}
