using System.Collections.Generic;

namespace Pelnemex.Eval
{
    /// <summary>
    /// The values of the reserved variables (&amp;B, &amp;C, &amp;0, ...) of an ADAPL program, by name and occurrence.
    /// </summary>
    public class ReservedVariableList
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Gets or sets an occurrence of a reserved variable; null when it has no value.
        /// </summary>
        public object this[string name, int occ]
        {
            get
            {
                object value;
                // The key joins name and occurrence, for example "&B[2]". Names compare
                // case-sensitively, and an occurrence never set gives null.
                return values.TryGetValue(name + "[" + occ + "]", out value) ? value : null;
            }
            set { values[name + "[" + occ + "]"] = value; }
        }

        /// <summary>
        /// Gets the first occurrence of a reserved variable.
        /// </summary>
        public object this[string name]
        {
            // Reads only occurrence 1. There is no setter, so writes go through the two-argument
            // indexer.
            get { return this[name, 1]; }
        }
    }
}
