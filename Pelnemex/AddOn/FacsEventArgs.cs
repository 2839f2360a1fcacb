using System;
using Pelnemex.Constants;
using Pelnemex.Eval.Interfaces;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A FACS operation of an ADAPL program on the record of an entry; the handler sets the error code.
    /// </summary>
    public class FacsEventArgs : EventArgs
    {
        /// <summary>
        /// ErrorCode is not set here, so it starts as NoError (0) until a handler sets it.
        /// FacsEntry has a public setter, so a handler may replace the entry.
        /// </summary>
        public FacsEventArgs(string fdName, IFacsEntry facsEntry)
        {
            FdName = fdName;
            FacsEntry = facsEntry;
        }

        /// <summary>
        /// Gets the fd name.
        /// </summary>
        public string FdName { get; private set; }

        /// <summary>
        /// Gets the facs entry.
        /// </summary>
        public IFacsEntry FacsEntry { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public ErrorCode ErrorCode { get; set; }
    }
}
