/*
 * Leaf that selects by a numbered pointer entry. With Number 7 the text is "pointer 7", wrapped in
 * any set functions, and the JSON holds "7" as a string.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

namespace Pelnemex.Query {
    public class PointerFileSearchLeaf : SearchLeaf, IPointerFileSearchLeaf {
        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        public int Number { get; set; }

        public override string ToString() {
            return SearchFunction(string.Format("pointer {0}", Number));
        }

        public override JProperty ToJSon() {
            return new JProperty("leaf", new JObject {
                    ["pointer"] = string.Format("{0}", Number),
                });
        }
    }
}
