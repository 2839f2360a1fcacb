/*
 * Names the field a leaf searches on, with an optional language, and renders it as text such as
 * "title[en]" or as a JSON object.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

namespace Pelnemex.Query {
    public class SearchField : ISearchField {
        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        public IFieldInfo FieldInfo { get; set; }

        public string Language { get; set; }

        private string fieldName;

        public string FieldName {
            // A set FieldInfo overrides the name given through the setter, which is only returned
            // while FieldInfo is null.
            get {
                if (FieldInfo == null) {
                    return fieldName;
                }
                return FieldInfo.Name;
            }
            set { fieldName = value; }
        }

        public override string ToString() {
            return FieldName + (!string.IsNullOrWhiteSpace(Language) ? string.Format("[{0}]", Language) : string.Empty);
        }

        public JObject ToJSon() {
            JObject jField = new JObject {
                ["name"] = FieldName
            };
            // Language is written only when it has visible characters, which matches the bracket
            // rule in ToString.
            if (!string.IsNullOrWhiteSpace(Language)) {
               jField.Add(new JProperty("language", Language));
            }
            return jField;
        }
    }
}
