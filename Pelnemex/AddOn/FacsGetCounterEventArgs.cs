using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// Asks the next number of a counter for an ADAPL program; the handler gives the count.
    /// </summary>
    public class FacsGetCounterEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        public string FdName { get; set; }

        /// <summary>
        /// Gets or sets the tag of the counter.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the counter.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        public long Count { get; set; }
    }
}
