/*
 * Leaf that restricts a search to named datasets and renders as text or as a JSON "leaf" array.
 * DatasetList must be set before either method runs.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Pelnemex.Query {
    public class DatasetSearchLeaf : SearchLeaf {
        public IList<IDatasetInfo> DatasetList { get; set; }

        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        public override JProperty ToJSon() {
            JArray jDatasetList = new JArray();
            // Each dataset becomes its own {"dataset": name} object, so two datasets give a
            // two-element array.
            foreach (IDatasetInfo dataset in DatasetList) {
                jDatasetList.Add(new JObject {
                    ["dataset"] = dataset.Name
                });
            }
            return new JProperty("leaf", jDatasetList);
        }

        public override string ToString() {
            return string.Format("dataset = {0}", string.Join(", ", DatasetList.Select(dataset => string.Format("'{0}'", dataset.Name))));
        }
    }
}
