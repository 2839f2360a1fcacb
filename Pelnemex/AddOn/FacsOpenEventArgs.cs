using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A FACS database that an ADAPL program opens; the handler adds its record and sets the error code.
    /// </summary>
    public class FacsOpenEventArgs : EventArgs
    {
        /// <summary>
        /// ErrorCode here is a plain int, not the ErrorCode enum, and it starts at 0 until the
        /// handler sets it. Pointer is carried as a double and stored unchanged.
        /// </summary>
        public FacsOpenEventArgs(string fdName, string path, long options, double pointer)
        {
            FdName = fdName;
            Path = path;
            Options = options;
            Pointer = pointer;
        }

        /// <summary>
        /// Gets the fd name.
        /// </summary>
        public string FdName { get; private set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        public long Options { get; private set; }

        /// <summary>
        /// Gets the pointer.
        /// </summary>
        public double Pointer { get; private set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public int ErrorCode { get; set; }
    }
}
