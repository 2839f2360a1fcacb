/*
 * Holds and edits the text of one field occurrence as an HTML text input at the screen field's
 * data position. Before RenderHtml creates the element, the text lives in the data field;
 * afterwards Data reads and writes the element's value, while data keeps the last text seen, which
 * KeyUp compares against so that TextChanged is raised only on a real change. Focus, key and
 * double-click handlers turn browser events into the editor's events, sending any exception to
 * OnError. Dispose detaches those handlers and removes the element from the document.
 */
using System;
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Dialog.RecordEditor.Events;
using Pelnemex.Dialog.RecordEditor.Exceptions;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// A text box for one occurrence of a field.
    /// </summary>
    internal class Input : EditorObject, IDisposable
    {
        #region Fields

        /// <summary>
        /// The KeyPressedCode that the browser reports for the Enter key.
        /// </summary>
        private const int EnterKey = 13;
        private string data = string.Empty;
        /// <summary>
        /// Set by RenderHtml from the editor mode and the role's rights; ReadOnly joins it with the
        /// screen's own edit access.
        /// </summary>
        private bool renderedReadOnly;
        #endregion

        internal Input(ScreenInfo screenInfo, ScreenFieldInfo screenFieldInfo, FieldInfo fieldInfo, int occ)
            : base(screenInfo, screenFieldInfo, screenFieldInfo.DataRow, screenFieldInfo.DataColumn)
        {
            FieldInfo = fieldInfo;
            Occ = occ;
        }

        #region Events

        /// <summary>
        /// Raised when the user changed the text.
        /// </summary>
        internal event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Raised when the user asks for an editor function (Enter in a repeated field appends an occurrence).
        /// </summary>
        internal event EventHandler<EditorFunctionEventArgs> FunctionRequest;

        internal event EventHandler<FieldEnterEventArgs> GotFocus;

        /// <summary>
        /// Raised when the user double-clicks a linked field.
        /// </summary>
        internal event EventHandler ZoomRecord;

        #endregion

        #region Properties

        internal FieldInfo FieldInfo { get; private set; }

        internal string Tag
        {
            get { return ScreenFieldInfo.Tag; }
        }

        internal int Occ { get; set; }

        /// <summary>
        /// The text in the box.
        /// </summary>
        internal string Data
        {
            // Before rendering this is the stored text; afterwards it is the live value the user
            // may have typed.
            get { return Element != null ? Element.GetAttribute("value") : data; }
            set
            {
                // Null is stored as empty; updating data here as well keeps KeyUp from reporting
                // text set in code as a user change.
                data = value ?? string.Empty;
                if (Element != null)
                {
                    Element.SetAttribute("value", data);
                }
            }
        }

        /// <summary>
        /// The field's group: occurrences of a group's fields are inserted and removed together.
        /// </summary>
        internal string Group
        {
            get { return FieldInfo == null ? null : FieldInfo.GroupName; }
        }

        internal bool Repeatable
        {
            get { return FieldInfo != null && FieldInfo.Repeated; }
        }

        internal bool Zoomable
        {
            get { return FieldInfo != null && FieldInfo.IsLinked; }
        }

        internal bool ReadOnly
        {
            get { return renderedReadOnly || ScreenFieldInfo.EditAccess == EditAccessType.ReadOnly; }
        }

        #endregion

        #region Methods

        internal bool Match(string tag, int occ)
        {
            return string.Equals(Tag, tag, StringComparison.OrdinalIgnoreCase) && Occ == occ;
        }

        /// <summary>
        /// A box for the next occurrence, yOffset rows below the given one.
        /// </summary>
        internal Input CreateRepeat(Input input, int yOffset)
        {
            // Only the occurrence number and the row differ from the original; its text is not
            // copied, so the new box starts empty.
            Input repeat = new Input(input.ScreenInfo, input.ScreenFieldInfo, input.FieldInfo, input.Occ + 1) { Parent = input.Parent };
            repeat.Top.Row = input.Top.Row + yOffset;
            return repeat;
        }

        /// <summary>
        /// Throws a ValidationException when a field the screen marks as not to be left empty is empty.
        /// </summary>
        internal void Validate()
        {
            // Only the NotEmpty rule is checked; text made only of spaces counts as filled.
            if (ScreenFieldInfo.Validation == ScreenValidationType.NotEmpty && string.IsNullOrEmpty(Data))
            {
                throw new ValidationException(ScreenValidationType.NotEmpty, Tag, Occ, Data);
            }
        }

        internal override void RenderData(string data, string language)
        {
            Data = data;
        }

        internal void Clear()
        {
            Data = string.Empty;
        }

        internal void Focus()
        {
            if (Element != null)
            {
                Element.Focus();
            }
        }

        internal void Cut()
        {
            Execute("Cut");
        }

        internal void Copy()
        {
            Execute("Copy");
        }

        internal void Paste()
        {
            Execute("Paste");
        }

        /// <summary>
        /// Takes the box out of the document.
        /// </summary>
        public void Dispose()
        {
            if (Element != null)
            {
                Element.GotFocus -= Element_GotFocus;
                Element.KeyUp -= Element_KeyUp;
                Element.KeyDown -= Element_KeyDown;
                Element.DoubleClick -= Element_DoubleClick;
                // Clearing OuterHtml removes the element from the page; with Element set to null,
                // Data falls back to data, and Focus, Cut, Copy and Paste do nothing.
                Element.OuterHtml = string.Empty;
                Element = null;
            }
        }

        internal override void RenderHtml(HtmlDocument document, int language, string role, EditorMode mode)
        {
            if (document == null)
            {
                return;
            }
            // Without a role there is no restriction: Undefined neither hides the box nor makes it
            // read-only.
            AccessType access = string.IsNullOrEmpty(role) ? AccessType.Undefined : ScreenFieldInfo.GetAccessRights(role);
            if (access == AccessType.None)
            {
                return;
            }
            // This must be set before CreateElement, because CreateElement calls Style, which
            // reads ReadOnly to choose the style.
            renderedReadOnly = mode == EditorMode.ReadOnly || access == AccessType.Read;
            HtmlElement element = CreateElement(document, "input");
            // Id from tag and occurrence, e.g. tag "Title" at occurrence 2 gives "Title_2".
            element.Id = Tag + "_" + Occ;
            element.SetAttribute("type", "text");
            // Text given through RenderData or Data before rendering is shown here.
            element.SetAttribute("value", data);
            if (ReadOnly)
            {
                element.SetAttribute("readOnly", "readOnly");
            }
            element.GotFocus += Element_GotFocus;
            element.KeyUp += Element_KeyUp;
            element.KeyDown += Element_KeyDown;
            element.DoubleClick += Element_DoubleClick;
        }

        protected override string Style()
        {
            return new InputTextStyle(ReadOnly, Top, ScreenFieldInfo.Columns, ScreenFieldInfo.DataFont,
                ScreenFieldInfo.DataForeground, ScreenFieldInfo.DataBackground, Zoomable).ToString();
        }

        void Execute(string command)
        {
            if (Element != null)
            {
                // ExecCommand works on the focused element, so the box takes focus first.
                Element.Focus();
                Element.Document.ExecCommand(command, false, null);
            }
        }

        void Element_GotFocus(object sender, HtmlElementEventArgs e)
        {
            try
            {
                if (GotFocus != null)
                {
                    GotFocus(this, new FieldEnterEventArgs(Tag, Occ, !ReadOnly, Repeatable, Zoomable, FieldInfo));
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        void Element_KeyUp(object sender, HtmlElementEventArgs e)
        {
            try
            {
                string text = Data;
                // KeyUp also fires for keys that leave the text as it is, such as arrows or Shift;
                // the comparison keeps those from raising TextChanged.
                if (text != data)
                {
                    data = text;
                    if (TextChanged != null)
                    {
                        TextChanged(this, new TextChangedEventArgs(Tag, Occ, text, Zoomable));
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        void Element_KeyDown(object sender, HtmlElementEventArgs e)
        {
            try
            {
                // Enter asks for a new occurrence only in a repeated, editable field that has a
                // listener; otherwise the handler does nothing.
                if (e.KeyPressedCode == EnterKey && Repeatable && !ReadOnly && FunctionRequest != null)
                {
                    FunctionRequest(this, new EditorFunctionEventArgs(EditorFunction.AppendOccurrence));
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        void Element_DoubleClick(object sender, HtmlElementEventArgs e)
        {
            try
            {
                // A double-click on a field that is not linked does nothing.
                if (Zoomable && ZoomRecord != null)
                {
                    ZoomRecord(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        #endregion
    }
}
