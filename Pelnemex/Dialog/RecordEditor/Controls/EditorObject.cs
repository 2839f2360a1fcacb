using System;
using System.Windows.Forms;
using Pelnemex.Dialog.Events;
using Pelnemex.Dialog.RecordEditor.Events;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// An object of a screen that the editor draws as an absolutely placed HTML element
    /// at a row and column of the screen's character grid.
    /// </summary>
    internal abstract class EditorObject
    {
        #region Fields

        /// <summary>
        /// One grid column is 7px and one row is 20px. Every pixel position of the editor comes
        /// from these.
        /// </summary>
        internal const int PixelsPerColumn = 7;
        internal const int PixelsPerRow = 20;
        /// <summary>
        /// Boxes start 4px left of their column so the border sits clear of text in that column.
        /// </summary>
        internal const int XOffsetForBoxes = -4;
        internal const int XOffsetForText = 2;

        #endregion

        #region Constructors

        /// <summary>
        /// Every object gets an object list, even though only boxes fill it.
        /// </summary>
        protected EditorObject(ScreenInfo screenInfo, ScreenFieldInfo screenFieldInfo, int row, int col)
        {
            ScreenInfo = screenInfo;
            ScreenFieldInfo = screenFieldInfo;
            Top = new EditorPoint(row, col);
            Top.PointChanged += Point_Changed;
            ObjectList = new EditorObjectList(this);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised before the object moves, with the rows it moves by.
        /// </summary>
        internal event EventHandler<RowEventArgs> Moving;

        internal event EventHandler<ExceptionEventArgs> Error;

        #endregion

        #region Properties

        internal ScreenInfo ScreenInfo { get; private set; }

        internal ScreenFieldInfo ScreenFieldInfo { get; private set; }

        /// <summary>
        /// The top left of the object on the screen grid.
        /// </summary>
        internal EditorPoint Top { get; private set; }

        /// <summary>
        /// The last row the object takes.
        /// </summary>
        internal virtual int BottomRow
        {
            get { return Top.Row; }
        }

        /// <summary>
        /// The box the object is drawn in, if any.
        /// </summary>
        internal Box Parent { get; set; }

        /// <summary>
        /// The objects within this object (only a box has any).
        /// </summary>
        internal EditorObjectList ObjectList { get; private set; }

        /// <summary>
        /// Set while the object is moved along with another one.
        /// </summary>
        internal bool MovingObject { get; set; }

        /// <summary>
        /// The object's HTML element, once rendered.
        /// </summary>
        protected HtmlElement Element { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Moves the object down (or, negative, up) by a number of rows.
        /// </summary>
        internal virtual void Move(int rows)
        {
            // Moving is raised before Top changes, so handlers compare against the old position.
            // Zero rows do nothing.
            if (rows != 0)
            {
                if (Moving != null)
                {
                    Moving(this, new RowEventArgs(rows));
                }
                Top.Row += rows;
            }
        }

        internal bool OnSameRow(int row)
        {
            // Inclusive at both ends. An object that isn't a box covers only its top row.
            return row >= Top.Row && row <= BottomRow;
        }

        internal bool OnSameRow(EditorObject other)
        {
            return OnSameRow(other.Top.Row);
        }

        /// <summary>
        /// Whether the object's top left lies within a box.
        /// </summary>
        internal bool InBox(Box box)
        {
            // An object is never inside itself. Only its top left is tested, inclusive of the
            // box's edges.
            return !ReferenceEquals(box, this) &&
                   Top.Row >= box.Top.Row && Top.Row <= box.BottomRow &&
                   Top.Col >= box.Top.Col && Top.Col <= box.Bottom.Col;
        }

        internal abstract void RenderHtml(HtmlDocument document, int language, string role, EditorMode mode);

        internal virtual void RenderData(string data, string language)
        {
        }

        /// <summary>
        /// The style attribute of the object's element.
        /// </summary>
        protected abstract string Style();

        /// <summary>
        /// Creates the object's element, placed by its style, in the document's body.
        /// </summary>
        protected HtmlElement CreateElement(HtmlDocument document, string tagName)
        {
            // Element is set before Style() runs and before the element is appended, so a later
            // point change restyles this same element.
            Element = document.CreateElement(tagName);
            Element.Style = Style();
            document.Body.AppendChild(Element);
            return Element;
        }

        protected void OnError(Exception exception)
        {
            if (Error != null)
            {
                Error(this, new ExceptionEventArgs(exception));
            }
            else
            {
                throw exception;
            }
        }

        /// <summary>
        /// Before the object is rendered there is no element, and a point change only updates the
        /// object's values.
        /// </summary>
        protected void Point_Changed(object sender, EventArgs e)
        {
            if (Element != null)
            {
                Element.Style = Style();
            }
        }

        /// <summary>
        /// The comparisons order objects by their Top points. Equality is not overloaded and stays
        /// by reference.
        /// </summary>
        public static bool operator <(EditorObject a, EditorObject b)
        {
            return a.Top < b.Top;
        }

        public static bool operator >(EditorObject a, EditorObject b)
        {
            return a.Top > b.Top;
        }

        public static bool operator <=(EditorObject a, EditorObject b)
        {
            return a.Top <= b.Top;
        }

        public static bool operator >=(EditorObject a, EditorObject b)
        {
            return a.Top >= b.Top;
        }

        #endregion
    }
}
