/*
 * Leaf that selects by a numbered profile. With Number 3 the text is "profile 3", wrapped in any
 * set functions, while the JSON stores "3" as a string, not a number.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

namespace Pelnemex.Query {
    public class ProfileSearchLeaf : SearchLeaf, IPointerFileSearchLeaf {
        public int Number { get; set; }

        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        public override string ToString() {
            return SearchFunction(string.Format("profile {0}", Number));
        }

        public override JProperty ToJSon() {
            return new JProperty("leaf", new JObject {
                    ["profile"] = string.Format("{0}", Number),
                });
        }
    }
}
