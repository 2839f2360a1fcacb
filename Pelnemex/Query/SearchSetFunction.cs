/*
 * Pairs a display name with a set-function value; ToString returns only the name, which is null
 * until set.
 */
#region Using directives

using Pelnemex.Constants;

#endregion

namespace Pelnemex.Query {
    public class SearchSetFunction {
        public string Name {
            get;
            set;
        }

        public SearchSetFunctions Function {
            get;
            set;
        }

        public override string ToString() {
            return Name;
        }
    }
}
