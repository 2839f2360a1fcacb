using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A yes/no question of an ADAPL program; the handler gives the answer.
    /// </summary>
    public class YesNoEventArgs : EventArgs
    {
        /// <summary>
        /// Top, Left and Default arrive as strings and are not parsed here. Response starts false
        /// and stays false unless a handler sets it.
        /// </summary>
        public YesNoEventArgs(string top, string left, string text, string dflt)
        {
            Top = top;
            Left = left;
            Text = text;
            Default = dflt;
        }

        /// <summary>
        /// Gets the top.
        /// </summary>
        public string Top { get; private set; }

        /// <summary>
        /// Gets the left.
        /// </summary>
        public string Left { get; private set; }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the default.
        /// </summary>
        public string Default { get; private set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        public bool Response { get; set; }
    }
}
