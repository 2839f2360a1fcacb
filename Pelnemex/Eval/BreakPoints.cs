using System.Collections.Generic;

namespace Pelnemex.Eval
{
    /// <summary>
    /// The instruction pointers at which a running ADAPL program breaks.
    /// </summary>
    public class BreakPoints : HashSet<int>
    {
        /// <summary>
        /// Whether the program breaks at an instruction.
        /// </summary>
        public bool Break(int ip)
        {
            // Adding the same pointer twice keeps a single entry, so one Remove clears the break.
            return Contains(ip);
        }
    }
}
