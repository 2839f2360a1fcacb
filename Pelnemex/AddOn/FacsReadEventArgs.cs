using System;
using Pelnemex.Constants;
using Pelnemex.Eval.Interfaces;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A FACS read of an ADAPL program; the handler reads the record into the entry and sets the error code.
    /// </summary>
    public class FacsReadEventArgs : EventArgs
    {
        /// <summary>
        /// Options is a FacsReadOptions flag set, e.g. Next | UseText = 10. UseValue is an object
        /// and is stored unconverted. Unlike in FacsEventArgs, FacsEntry is read-only here.
        /// ErrorCode is an int that starts at 0 until the handler sets it.
        /// </summary>
        public FacsReadEventArgs(string fdName, string tag, FacsReadOptions options, string indexTag, object useValue, IFacsEntry facsEntry)
        {
            FdName = fdName;
            Tag = tag;
            Options = options;
            IndexTag = indexTag;
            UseValue = useValue;
            FacsEntry = facsEntry;
        }

        /// <summary>
        /// Gets the fd name.
        /// </summary>
        public string FdName { get; private set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        public FacsReadOptions Options { get; private set; }

        /// <summary>
        /// Gets the index tag.
        /// </summary>
        public string IndexTag { get; private set; }

        /// <summary>
        /// Gets the use value.
        /// </summary>
        public object UseValue { get; private set; }

        /// <summary>
        /// Gets the facs entry.
        /// </summary>
        public IFacsEntry FacsEntry { get; private set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public int ErrorCode { get; set; }
    }
}
