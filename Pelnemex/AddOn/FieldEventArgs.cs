using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A field that an ADAPL program points at (errorf, set cursor).
    /// </summary>
    public class FieldEventArgs : EventArgs
    {
        /// <summary>
        /// Only names a field; no value travels with it. Occurrence is stored as given, with no
        /// range check.
        /// </summary>
        public FieldEventArgs(string fdName, string tag, int occurrence)
        {
            FdName = fdName;
            Tag = tag;
            Occurrence = occurrence;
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
        /// Gets the occurrence.
        /// </summary>
        public int Occurrence { get; private set; }
    }
}
