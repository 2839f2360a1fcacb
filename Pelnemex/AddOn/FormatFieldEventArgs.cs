using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A field value to format; the handler may replace the value.
    /// </summary>
    public class FormatFieldEventArgs : EventArgs
    {
        /// <summary>
        /// Value has a public setter so the handler can write the formatted text back. Format stays
        /// read-only.
        /// </summary>
        public FormatFieldEventArgs(string format, string value)
        {
            Format = format;
            Value = value;
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        public string Format { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; set; }
    }
}
