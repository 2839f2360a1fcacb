using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// TextChangedEventArgs
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class TextChangedEventArgs
        /// </summary>
        /// <param name="tag">field tag</param>
        /// <param name="occurrence">field occurence</param>
        /// <param name="newText">new text</param>
        /// <param name="canZoom">can zoom</param>
        /// <param name="cancel">Cancel</param>
        public TextChangedEventArgs(string tag, int occurrence, string newText, bool canZoom, bool cancel = false)
        {
            // cancel is optional and defaults to false. Cancel is the only property a handler can
            // change; the tag, occurrence, text and zoom flag stay fixed.
            Tag = tag;
            Occurrence = occurrence;
            NewText = newText;
            CanZoom = canZoom;
            Cancel = cancel;
        }

        /// <summary>
        /// Field Tag
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Tag Occurecne
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// New Text
        /// </summary>
        public string NewText { get; private set; }

        /// <summary>
        /// Can Zomm
        /// </summary>
        public bool CanZoom { get; private set; }

        /// <summary>
        /// To String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns NewText directly, so this is null when the new text is null.
            return NewText;
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public bool Cancel { get; set; }
    }
}
