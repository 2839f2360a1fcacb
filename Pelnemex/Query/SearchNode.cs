/*
 * Inner node of a search tree that joins two pages with a Boolean operator. Text and JSON are
 * built by recursing into both sides, so a whole tree renders from its root.
 */
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

namespace Pelnemex.Query {
    public class SearchNode : SearchPage, ISearchNode
    {
        public ISearchPage Lhs { get; private set; }

        public BooleanOperator BooleanOperator { get; private set; }

        public ISearchPage Rhs { get; private set; }

        public SearchNode(ISearchPage lhs, BooleanOperator booleanOperator, ISearchPage rhs) {
            Lhs = lhs;
            BooleanOperator = booleanOperator;
            Rhs = rhs;
        }

        public override string ToString() {
            // Each side sits in parentheses to keep nesting unambiguous: leaves A and B joined by
            // Or give "(A) or (B)", and set functions then wrap that with the last one outermost.
            string statement = string.Format("({0}) {1} ({2})", Lhs, BooleanOperatorToString(BooleanOperator), Rhs);
            foreach (SearchSetFunctions searchSetFunction in SetFunctions) {
                if (searchSetFunction != SearchSetFunctions.None) {
                    statement = string.Format("{0}({1})", searchSetFunction, statement);
                }
            }
            return statement;
        }

        private static string BooleanOperatorToString(BooleanOperator booleanOperator) {
            switch (booleanOperator) {
                case Constants.BooleanOperator.And:
                    return "and";
                case Constants.BooleanOperator.Or:
                    return "or";
                case Constants.BooleanOperator.Not:
                    return "and not";
                case Constants.BooleanOperator.When:
                    return "when";
                case Constants.BooleanOperator.WhenNot:
                    return "when not";
            }
            // An operator not listed above yields null, which string.Format renders as nothing
            // between the operands.
            return null;
        }

        public override JProperty ToJSon() {
            return new JProperty(
                "node",
                new JObject {
                        ["lhs"] = new JObject((object)Lhs.ToJSon()),
                        ["operator"] = BooleanOperator.ToString(),
                        ["rhs"] = new JObject((object)Rhs.ToJSon())
                    });
        }
    }
}
