using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A Word document that an ADAPL program creates; the handler gives the result.
    /// </summary>
    public class WordEventArgs : EventArgs
    {
        /// <summary>
        /// Options is a double and Language is an int; both are stored unchanged, and none of the
        /// inputs is checked here. Result starts at 0 and stays 0 unless a handler sets it.
        /// </summary>
        public WordEventArgs(string document, string template, double options, int language, string dataLanguageId)
        {
            Document = document;
            Template = template;
            Options = options;
            Language = language;
            DataLanguageId = dataLanguageId;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        public string Document { get; private set; }

        /// <summary>
        /// Gets the template.
        /// </summary>
        public string Template { get; private set; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        public double Options { get; private set; }

        /// <summary>
        /// Gets the language.
        /// </summary>
        public int Language { get; private set; }

        /// <summary>
        /// Gets the data language id.
        /// </summary>
        public string DataLanguageId { get; private set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public int Result { get; set; }
    }
}
