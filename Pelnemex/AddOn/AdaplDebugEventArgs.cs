using System;
using Pelnemex.Constants;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// Debug information of a running ADAPL program.
    /// </summary>
    public class AdaplDebugEventArgs : EventArgs
    {
        /// <summary>
        /// The properties are set only here and are read-only afterwards. Value and Text are stored
        /// as given, null text included.
        /// </summary>
        public AdaplDebugEventArgs(DebugInfoEnum type, long value, string text)
        {
            Type = type;
            Value = value;
            Text = text;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public DebugInfoEnum Type { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public long Value { get; private set; }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; private set; }
    }
}
