using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A switch that an ADAPL program sets (wait).
    /// </summary>
    public class BooleanEventArgs : EventArgs
    {
        /// <summary>
        /// The value is fixed here, and the args carry no reply back to the program.
        /// </summary>
        public BooleanEventArgs(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public bool Value { get; private set; }
    }
}
