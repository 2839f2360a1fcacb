namespace Pelnemex.Dialog.RecordEditor
{
    /// <summary>
    /// Function that can be called on RecordEditor
    /// </summary>
    public enum EditorFunction
    {
        /// <summary>
        /// Insert in this occurrence
        /// </summary>
        InsertOccurrence = 0,

        /// <summary>
        /// Delete this occurrence
        /// </summary>
        DeleteOccurrence = 1,

        /// <summary>
        /// Append a new occurrence at the end
        /// </summary>
        AppendOccurrence = 2,

        /// <summary>
        /// Append a new occurrence above the current occurrence
        /// </summary>
        AddOccurrenceAbove = 3
    }

    /// <summary>
    /// Mode RecordEditor can be in
    /// </summary>
    public enum EditorMode
    {
        /// <summary>
        /// Read only mode
        /// </summary>
        ReadOnly = 0,

        /// <summary>
        /// Edit fields
        /// </summary>
        Edit = 1
    }
}

namespace Pelnemex.Dialog.RecordEditor.Constants
{
    /// <summary>
    /// Border styles
    /// </summary>
    public enum BorderStyle
    {
        /// <summary>
        /// groove
        /// </summary>
        Groove = 0
    }

    /// <summary>
    /// Border width
    /// </summary>
    public enum BorderWidth
    {
        /// <summary>
        /// A thin width.
        /// </summary>
        Thin = 0
    }

    /// <summary>
    /// Style of the mouse cursor for table row body cells.
    /// See http://www.w3.org/TR/2008/CR-CSS2-20080411/ui.html#cursor-props for more information.
    /// </summary>
    public enum CursorStyle
    {
        /// <summary>
        /// User agent determines the cursor to display based on the current context.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Indicates a link.
        /// </summary>
        Hand = 1
    }

    /// <summary>
    /// Font styles
    /// </summary>
    public enum FontStyle
    {
        /// <summary>
        /// A italic font style.
        /// </summary>
        Italic = 0
    }

    /// <summary>
    /// Font weights
    /// </summary>
    public enum FontWeight
    {
        /// <summary>
        /// A bold font style.
        /// </summary>
        Bold = 0
    }

    /// <summary>
    /// Text align
    /// </summary>
    public enum TextAlign
    {
        /// <summary>
        /// Text aligned center
        /// </summary>
        Center = 0,

        /// <summary>
        /// Text aligned left
        /// </summary>
        Left = 1,

        /// <summary>
        /// Text aligned right
        /// </summary>
        Right = 2
    }

    /// <summary>
    /// Text decoration
    /// </summary>
    public enum TextDecoration
    {
        /// <summary>
        /// underlined text
        /// </summary>
        Underline = 0,

        /// <summary>
        /// no decoration
        /// </summary>
        None = 1
    }
}
