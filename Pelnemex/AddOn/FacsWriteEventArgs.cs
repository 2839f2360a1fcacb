using System;
using Pelnemex.Eval.Interfaces;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A FACS write of an ADAPL program.
    /// </summary>
    public class FacsWriteEventArgs : FacsEventArgs
    {
        /// <summary>
        /// Options is a plain int here, not FacsReadOptions. The entry and the error code come from
        /// FacsEventArgs.
        /// </summary>
        public FacsWriteEventArgs(string fdName, int options, IFacsEntry facsEntry)
            : base(fdName, facsEntry)
        {
            Options = options;
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        public int Options { get; private set; }
    }
}
