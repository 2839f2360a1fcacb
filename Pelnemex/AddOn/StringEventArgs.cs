using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A text that an ADAPL program shows (display, errorm, status bar).
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Text is stored as given, null included, and no reply is carried back.
        /// </summary>
        public StringEventArgs(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; private set; }
    }
}
