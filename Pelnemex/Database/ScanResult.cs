using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// Scan result container.
    /// </summary>
    public class ScanResult : IScanResult
    {
        /// <summary>
        /// The key list.
        /// </summary>
        public IScanKeyList KeyList { get; set; }

        /// <summary>
        /// Hits count.
        /// </summary>
        public int Hits { get; set; }

        /// <summary>
        /// How many keys are "behind" this key list.
        /// </summary>
        public int Forward { get; set; }

        /// <summary>
        /// How many keys are infront this key list.
        /// </summary>
        public int Backward { get; set; }
    }
}
