/*
 * Leaf comparing a field to a value with an operator. When LinkedSearchPage is set, it stands for
 * a search through a linked field instead, and it can take its value from the linked leaf.
 */
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

namespace Pelnemex.Query {
    public class SearchOnFieldLeaf : SearchLeaf, ISearchOnFieldLeaf {
        public ISearchField TargetField { get; set; }

        public Constants.SearchOperator Operator { get; set; }

        public object Value { get; set; }

        public bool FullMatch { get; set; }

        public ISearchPage LinkedSearchPage { get; set; }

        public bool IsThesaurusSearch {
            get {
                // True for these seven operators only; any other operator gives false.
                return Operator == Constants.SearchOperator.EqualWith ||
                       Operator == Constants.SearchOperator.GreaterThanEqualWith ||
                       Operator == Constants.SearchOperator.GreaterThanWith ||
                       Operator == Constants.SearchOperator.NotEqualWith ||
                       Operator == Constants.SearchOperator.LessThanWith ||
                       Operator == Constants.SearchOperator.ContainsWith ||
                       Operator == Constants.SearchOperator.StartsNearWith;
            }
        }

        public string SearchValue {
            get {
                if (Value != null) {
                    return Value.ToString();
                }
                // With no own value, the linked page supplies it. The cast throws if that page is
                // not an ISearchOnFieldLeaf, and a missing linked page gives null.
                return ((ISearchOnFieldLeaf)LinkedSearchPage)?.SearchValue;
            }
        }

        public override string ToString() {
            // The linked form is "field->linked text" and is not wrapped in set functions;
            // otherwise a value x gives text such as "field Operator 'x'".
            if (LinkedSearchPage != null) {
                return string.Format("{0}->{1}", TargetField, LinkedSearchPage);
            }

            return SearchFunction(string.Format("{0} {1} '{2}'", TargetField, Operator, Value));
        }

        public override JProperty ToJSon() {
            return new JProperty(
                "leaf",
                new JObject {
                    ["field"] = TargetField.ToJSon(),
                    ["operator"] = Operator.ToString(),
                    ["value"] = SearchValue,
                    ["fullmatch"] = FullMatch
                });
        }
    }
}
