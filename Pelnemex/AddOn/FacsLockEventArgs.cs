using System;
using Pelnemex.Eval.Interfaces;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A FACS lock or unlock of an ADAPL program.
    /// </summary>
    public class FacsLockEventArgs : FacsEventArgs
    {
        /// <summary>
        /// AdaplName is not a constructor argument, so it stays null until someone sets it.
        /// </summary>
        public FacsLockEventArgs(string fdName, IFacsEntry facsEntry)
            : base(fdName, facsEntry)
        {
        }

        /// <summary>
        /// Gets or sets the adapl name.
        /// </summary>
        public string AdaplName { get; set; }
    }
}
