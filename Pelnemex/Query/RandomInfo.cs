/*
 * Holds random-sampling settings and converts them to query text and to a JSON "random" property.
 * FromJSon reads the object that contains that property, so wrapping ToJSon's output in a JObject
 * round-trips all three values.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Pelnemex.Query {
    public class RandomInfo : IRandomInfo {
        private const string RandomJName = "random";
        private const string SampleJName = "sample";
        private const string SeedJName = "seed";
        private const string UniqueJName = "unique";

        public int Sample { get; set; }

        public int Seed { get; set; }

        public bool Unique { get; set; }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // The leading space lets the result be appended straight after other query text;
            // Sample 10, Seed 5, Unique true gives " random 10 seed 5 unique".
            sb.Append(string.Format(" random {0}", Sample));
            // A seed of zero or below is left out of the text, though ToJSon still writes it.
            if (Seed > 0) {
                sb.Append(string.Format(" seed {0}", Seed));
            }
            if (Unique) {
                sb.Append(" unique");
            }
            return sb.ToString();
        }

        internal static IRandomInfo FromJSon(JObject jObject) {
            RandomInfo result = null;
            JObject jRandom = jObject[RandomJName] as JObject;
            // Without a "random" object the method returns null. A key holding the wrong type
            // makes the explicit cast throw, and a missing key keeps the default 0 or false.
            if (jRandom != null) {
                result = new RandomInfo();
                if (jRandom[SampleJName] != null) {
                    result.Sample = (int)jRandom[SampleJName];
                }
                if (jRandom[SeedJName] != null) {
                    result.Seed = (int)jRandom[SeedJName];
                }
                if (jRandom[UniqueJName] != null) {
                    result.Unique = (bool)jRandom[UniqueJName];
                }
            }
            return result;
        }

        public JProperty ToJSon() {
            return new JProperty(
                RandomJName,
                new JObject {
                    [SampleJName] = Sample,
                    [SeedJName] = Seed,
                    [UniqueJName] = Unique
                });
        }
    }
}
