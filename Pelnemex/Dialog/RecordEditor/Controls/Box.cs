/*
 * Turns editor row and column positions into inline CSS strings for boxes, buttons, text inputs
 * and labels, and keeps editor objects in a tree in which each Box owns its own EditorObjectList.
 * EditorObjectList.Add passes a new object to the first box in the list that contains it.
 * Otherwise it inserts the object before the first object that compares greater, or appends it and
 * grows the parent box if needed, and it wires the object's Moving event to the list or to the
 * parent box. When an object moves, every other object at or below its Top shifts by the same
 * rows, with MovingObject set so the cascade does not repeat, and a box then grows through Expand
 * and its expanding callback. Insert and Remove renumber Occ among inputs sharing a Tag, and the
 * Find methods search depth-first into nested boxes in list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using Pelnemex.Dialog.Events;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Screen;

// Economical use of CSS: http://reference.sitepoint.com/css/shorthandproperties

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// Pixel geometry for a box: the top corner gives left and top, and the span between the
    /// corners gives width and height, each with a small fixed pixel adjustment.
    /// </summary>
    internal class BoxStyle
    {
        #region Fields

        private readonly int left;
        private readonly int top;
        private readonly int width;
        private readonly int height;
        private readonly Constants.BorderStyle borderStyle;
        private readonly Constants.BorderWidth borderWidth;
        #endregion

        public BoxStyle(EditorPoint top, EditorPoint bottom)
        {
            #region style="position: absolute; left: 156px; top: 126px; width: 0px; height: 0px; border: thin solid #000000";
            left = top.Col * EditorObject.PixelsPerColumn + EditorObject.XOffsetForBoxes;
            // Rows are counted from 1, so row 1 maps to the first pixel row before the +7. For a
            // box from row 3 to row 7, top is 2*PixelsPerRow+7 and height is 4*PixelsPerRow-6.
            this.top = (top.Row - 1) * EditorObject.PixelsPerRow + 7;
            width = (bottom.Col - top.Col) * EditorObject.PixelsPerColumn + 8;
            height = (bottom.Row - top.Row) * EditorObject.PixelsPerRow - 6;
            #endregion
        }

        public override string ToString()
        {
            // The properties are written in the order they are concatenated here.
            return Css.PositionAbsolute +
                   Css.Left(left) +
                   Css.Top(top) +
                   Css.Width(width) +
                   Css.Height(height) +
                   Css.BorderStyle(borderStyle) +
                   Css.BorderWidth(borderWidth);
        }
    }

    /// <summary>
    /// Button geometry: width arrives in columns and is scaled to pixels, with no extra offset,
    /// unlike boxes and labels.
    /// </summary>
    internal class ButtonStyle
    {
        #region Fields

        private readonly int top;
        private readonly int left;
        private readonly int width;
        private readonly Setup.PelnemexFont font;
        private readonly Setup.PelnemexColor foreground;
        private readonly Setup.PelnemexColor background;
        #endregion

        public ButtonStyle(EditorPoint location, int width, Setup.PelnemexFont font, Setup.PelnemexColor foreground, Setup.PelnemexColor background)
        {
            // Row is 1-based, as in the other styles, so row 1 sits at top 0.
            top = (location.Row - 1) * EditorObject.PixelsPerRow;
            left = location.Col * EditorObject.PixelsPerColumn;
            this.width = width * EditorObject.PixelsPerColumn;
            this.font = font;
            this.foreground = foreground;
            this.background = background;
        }

        public override string ToString()
        {
            return Css.PositionAbsolute +
                   Css.Left(left) +
                   Css.Top(top) +
                   Css.Width(width) +
                   Css.FontStyle(font) +
                   Css.Color(foreground) +
                   Css.Background(background);
        }
    }

    internal class InputTextStyle
    {
        #region Fields

        private readonly bool readOnly;
        private readonly int top;
        private readonly int left;
        private readonly int width;
        private readonly Setup.PelnemexFont font;
        private readonly Setup.PelnemexColor foreground;
        private readonly Setup.PelnemexColor background;
        #endregion

        public InputTextStyle(bool readOnly, EditorPoint location, int width, Setup.PelnemexFont font, Setup.PelnemexColor foreground, Setup.PelnemexColor background, bool zoomable)
        {
            this.readOnly = readOnly;
            top = (location.Row - 1) * EditorObject.PixelsPerRow;
            left = location.Col * EditorObject.PixelsPerColumn;
            this.width = width * EditorObject.PixelsPerColumn;
            this.font = font;
            // A zoomable input is shown underlined by swapping in a copy of the font with the
            // Underline style added.
            if (zoomable)
            {
                this.font = new Setup.PelnemexFont(font, Setup.FontStyle.Underline);
            }
            this.foreground = foreground;
            this.background = background;
        }

        public override string ToString()
        {
            // Only read-only inputs get the configured background, so editable ones keep the
            // browser default. Every input gets a fixed 1px solid black border.
            return Css.PositionAbsolute +
                   Css.Left(left) +
                   Css.Top(top) +
                   Css.Width(width) +
                   Css.FontStyle(font) +
                   Css.Color(foreground) +
                   (readOnly ? Css.Background(background) : string.Empty) +
                   "border-style: solid; border-width: 1px; border-color: Black;";
        }
    }

    /// <summary>
    /// Label geometry and alignment: the column is shifted by XOffsetForText, and the justification
    /// is kept as a CSS text alignment.
    /// </summary>
    internal class LabelStyle
    {
        #region Fields

        private readonly int left;
        private readonly int top;
        private readonly int width;
        private readonly Setup.PelnemexFont font;
        private readonly Setup.PelnemexColor background;
        private readonly Setup.PelnemexColor foreground;
        private readonly Constants.TextAlign alignment;
        #endregion

        public LabelStyle(int row, int col, int width, Setup.PelnemexFont font, Setup.PelnemexColor foreground, Setup.PelnemexColor background, JustificationType alignment)
        {
            top = (row - 1) * EditorObject.PixelsPerRow;
            left = col * EditorObject.PixelsPerColumn + EditorObject.XOffsetForText;
            this.width = width * EditorObject.PixelsPerColumn;
            this.font = font;
            this.background = background;
            this.foreground = foreground;
            // Only Center and Right are mapped explicitly, and every other justification value
            // falls back to Left.
            switch (alignment)
            {
                case JustificationType.Center:
                    this.alignment = Constants.TextAlign.Center;
                    break;
                case JustificationType.Right:
                    this.alignment = Constants.TextAlign.Right;
                    break;
                default:
                    this.alignment = Constants.TextAlign.Left;
                    break;
            }
        }

        public override string ToString()
        {
            // Left-aligned labels leave out width and text-align so they size to their text.
            // Centered or right-aligned labels need the fixed width to give the alignment an area
            // to work in.
            if (alignment == Constants.TextAlign.Left)
            {
                return Css.PositionAbsolute +
                       Css.Left(left) +
                       Css.Top(top) +
                       Css.FontStyle(font) +
                       Css.Background(background) +
                       Css.Color(foreground);
            }
            return Css.PositionAbsolute +
                   Css.Left(left) +
                   Css.Top(top) +
                   Css.Width(width) +
                   Css.FontStyle(font) +
                   Css.Background(background) +
                   Css.Color(foreground) +
                   Css.TextAlign(alignment);
        }
    }

    /// <summary>
    /// Ordered list of editor objects belonging to parent, which is null at the top level and a Box
    /// when the list is that box's contents.
    /// </summary>
    internal class EditorObjectList : List<EditorObject>
    {
        #region Constructors

        private readonly EditorObject parent;

        internal EditorObjectList(EditorObject parent)
        {
            this.parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hides List.Add with new rather than overriding it, so the routing below only happens
        /// when the call is made through an EditorObjectList reference.
        /// </summary>
        internal new void Add(EditorObject editorObject)
        {
            Box parentBox = parent as Box;
            // Rows in XML are sorted by Top and Left
            foreach (EditorObject e in this)
            {
                Box currentBox = e as Box;
                // The first box in this list that contains the object takes it, and the box's own
                // list repeats this routing one level down.
                if (currentBox != null && editorObject.InBox(currentBox))
                {
                    currentBox.ObjectList.Add(editorObject);
                    return;
                }
                // Uses EditorObject's comparison operator. Inserting before the first greater
                // object keeps the list in order.
                if (e > editorObject)
                {
                    if (parentBox != null)
                    {
                        editorObject.Parent = parentBox;
                        editorObject.Moving += parentBox.InputObject_Moving;
                    }
                    else
                    {
                        editorObject.Moving += EditorObject_Moving;
                    }
                    // Goes through this class's Insert, so Occ numbers of inputs with the same Tag
                    // are shifted to make room.
                    int index = IndexOf(e);
                    Insert(index, editorObject);
                    return;
                }
            }

            // Reaching here means no object in the list compares greater, so the new one goes at
            // the end.
            if (parent != null)
            {
                // If the object reaches or passes the box's bottom, the box grows by the
                // difference plus one. For example, a box ending at row 10 and an object ending at
                // row 12 give Expand(3), and the bottom becomes row 13.
                if (editorObject.BottomRow >= parentBox.BottomRow)
                {
                    int expansion = editorObject.BottomRow - parentBox.BottomRow;
                    parentBox.Expand(expansion + 1); // One extra row to make space for input boxes
                }
                editorObject.Parent = parentBox;
                editorObject.Moving += parentBox.InputObject_Moving;
                // Add at the end
                base.Add(editorObject);
            }
            else
            {
                editorObject.Moving += EditorObject_Moving;
                // Add at the end
                base.Add(editorObject);
            }
        }

        /// <summary>
        /// List-level Moving handler. When a non-box object moves on its own, every other object
        /// whose Top is at or below the mover's Top is shifted by the same rows. Moving boxes are
        /// ignored here.
        /// </summary>
        private void EditorObject_Moving(object sender, RowEventArgs e)
        {
            EditorObject eo = sender as EditorObject;
            if (!(eo is Box) && !eo.MovingObject)
            {
                foreach (EditorObject other in this)
                {
                    if (other != eo && other.Top >= eo.Top)
                    {
                        // MovingObject is set around each shift so that any Moving event the
                        // shifted object raises is ignored by the check above and does not start a
                        // second cascade.
                        other.MovingObject = true;
                        other.Move(e.Rows);
                        other.MovingObject = false;
                    }
                }
            }
            
        }

        /// <summary>
        /// Before an Input is inserted, every Input in this list with the same Tag and an Occ at or
        /// above the new one's is bumped by one, so the new one takes that slot. For example,
        /// existing occurrences 1, 2 and 3 plus an inserted 2 leave the old ones as 1, 3 and 4.
        /// Inputs in nested boxes are not renumbered.
        /// </summary>
        internal new void Insert(int index, EditorObject editorObject)
        {
            Input input = editorObject as Input;
            if (input != null)
            {
                foreach (EditorObject e in this)
                {
                    Input currentInput = e as Input;
                    if (currentInput != null && input.Tag == currentInput.Tag && currentInput.Occ >= input.Occ)
                    {
                        currentInput.Occ++;
                    }
                }
            }
            base.Insert(index, editorObject);
        }

        /// <summary>
        /// Reverse of Insert: inputs with the same Tag and a higher Occ move down by one, so
        /// removing 2 from 1, 2, 3 leaves 1, 2. The removed input is disposed before it leaves the
        /// list.
        /// </summary>
        internal new void Remove(EditorObject editorObject)
        {
            Input input = editorObject as Input;
            if (input != null)
            {
                foreach (EditorObject e in this)
                {
                    Input currentInput = e as Input;
                    if (currentInput != null && input.Tag == currentInput.Tag && currentInput.Occ > input.Occ)
                    {
                        currentInput.Occ--;
                    }
                }
                input.Dispose();
            }
            base.Remove(editorObject);
        }

        /// <summary>
        /// Collects the other inputs with the same Group and Occ as input, searching nested boxes
        /// as well. The input itself is never included.
        /// </summary>
        internal List<Input> GetGroupMembers(Input input)
        {
            List<Input> list = new List<Input>();
            GetGroupMembers(input, list);
            return list;
        }

        private void GetGroupMembers(Input input, List<Input> list)
        {
            // A null or empty Group means the input has no group, and the list stays empty.
            if (string.IsNullOrEmpty(input.Group))
            {
                return;
            }
            foreach (EditorObject eo in this)
            {
                Box box = eo as Box;
                if (box != null)
                {
                    box.ObjectList.GetGroupMembers(input, list);
                }
                else
                {
                    Input current = eo as Input;
                    if (current != null && current != input && current.Group == input.Group && current.Occ == input.Occ)
                    {
                        list.Add(current);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the group is empty, and false at the first member that is not on the
        /// same row as input.
        /// </summary>
        public bool GroupOnSameRow(Input input)
        {
            List<Input> group = new List<Input>();
            GetGroupMembers(input, group);
            foreach (Input currentInput in group)
            {
                if (!currentInput.OnSameRow(input))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Depth-first search: a box's contents are searched before the next sibling, and the first
        /// Input or ImageControl whose Match succeeds is returned. Returns null when nothing
        /// matches.
        /// </summary>
        internal EditorObject FindElement(string tag, int occ)
        {
            foreach (EditorObject eo in this)
            {
                Box box = eo as Box;
                if (box != null)
                {
                    EditorObject result = box.ObjectList.FindElement(tag, occ);
                    if (result != null)
                    {
                        return result;
                    }
                }
                Input input = eo as Input;
                if (input != null && input.Match(tag, occ))
                {
                    return input;
                }
                ImageControl image = eo as ImageControl;
                if (image != null && image.Match(tag, occ))
                {
                    return image;
                }
            }
            return null;
        }

        /// <summary>
        /// Same traversal as FindElement, but only image controls can match.
        /// </summary>
        internal EditorObject FindImageElement(string tag, int occ)
        {
            foreach (EditorObject eo in this)
            {
                Box box = eo as Box;
                if (box != null)
                {
                    EditorObject result = box.ObjectList.FindImageElement(tag, occ);
                    if (result != null)
                    {
                        return result;
                    }
                }
                ImageControl image = eo as ImageControl;
                if (image != null && image.Match(tag, occ))
                {
                    return image;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first Input that is not read-only, in list order, descending into each box
        /// at the point where the box is reached. Returns null if there is none.
        /// </summary>
        internal EditorObject FindFirstEditableObject()
        {
            foreach (EditorObject eo in this)
            {
                Input input = eo as Input;
                if (input != null && !input.ReadOnly)
                {
                    return eo;
                }
                Box box = eo as Box;
                if (box != null)
                {
                    EditorObject result = box.FindFirstEditableObject();
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Like FindFirstEditableObject, but the input's Tag and Occ must also equal the given
        /// values exactly.
        /// </summary>
        internal EditorObject FindEditableObject(string tag, int occ)
        {
            foreach (EditorObject eo in this)
            {
                Input input = eo as Input;
                if (input != null && !input.ReadOnly && input.Tag == tag && input.Occ == occ)
                {
                    return eo;
                }
                Box box = eo as Box;
                if (box != null)
                {
                    EditorObject result = box.FindEditableObject(tag, occ);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// A box drawn around the screen objects within it; it grows when they need more rows.
    /// </summary>
    internal class Box : EditorObject
    {
        #region Fields

        /// <summary>
        /// Callback supplied by the creator of the box. It is raised after the bottom row changes
        /// and may be null.
        /// </summary>
        private readonly EventHandler<RowEventArgs> expanding;
        #endregion

        /// <summary>
        /// The top-left corner comes from the field's text position and the bottom-right from its
        /// data position. Point_Changed is subscribed to the bottom corner's PointChanged event.
        /// </summary>
        internal Box(ScreenInfo screenInfo, ScreenFieldInfo screenFieldInfo, EventHandler<RowEventArgs> expanding)
            : base(screenInfo, screenFieldInfo, screenFieldInfo.TextRow, screenFieldInfo.TextColumn)
        {
            Bottom = new EditorPoint(screenFieldInfo.DataRow, screenFieldInfo.DataColumn);
            Bottom.PointChanged += Point_Changed;
            this.expanding = expanding;
        }

        /// <summary>
        /// The bottom right of the box.
        /// </summary>
        internal EditorPoint Bottom { get; private set; }

        /// <summary>
        /// EditorObjectList.Add compares this value with a new child's bottom row to decide whether
        /// the box must grow.
        /// </summary>
        internal override int BottomRow
        {
            get { return Bottom.Row; }
        }

        /// <summary>
        /// Moves the box with the objects within it.
        /// </summary>
        internal override void Move(int rows)
        {
            // Moving the bottom by the same rows as the top keeps the height unchanged.
            base.Move(rows);
            Bottom.Row += rows;
            foreach (EditorObject editorObject in ObjectList)
            {
                // MovingObject makes InputObject_Moving return early for each child, so carrying
                // the contents along does not also grow the box.
                editorObject.MovingObject = true;
                editorObject.Move(rows);
                editorObject.MovingObject = false;
            }
        }

        /// <summary>
        /// Makes the box taller (or, negative, shorter) by a number of rows.
        /// </summary>
        internal void Expand(int rows)
        {
            // Zero rows changes nothing and raises no event. A negative value shrinks the box and
            // is passed on unchanged.
            if (rows != 0)
            {
                Bottom.Row += rows;
                if (expanding != null)
                {
                    expanding(this, new RowEventArgs(rows));
                }
            }
        }

        /// <summary>
        /// Moves the objects in the box below a moving one along with it and grows the box by as many rows.
        /// </summary>
        internal void InputObject_Moving(object sender, RowEventArgs e)
        {
            // Ignores senders that are not editor objects, and objects that are only being carried
            // along by another move.
            EditorObject moving = sender as EditorObject;
            if (moving == null || moving.MovingObject)
            {
                return;
            }
            foreach (EditorObject other in ObjectList)
            {
                // For example, an input moving down 2 rows pushes every other object at or below
                // its Top down 2, and then the box grows by 2 so they still fit.
                if (other != moving && other.Top >= moving.Top)
                {
                    other.MovingObject = true;
                    other.Move(e.Rows);
                    other.MovingObject = false;
                }
            }
            Expand(e.Rows);
        }

        /// <summary>
        /// Returns the first direct child on the given row. If a child box is not on that row
        /// itself, its contents are searched before moving on.
        /// </summary>
        internal EditorObject FindFirstEditorObject(int row)
        {
            foreach (EditorObject editorObject in ObjectList)
            {
                if (editorObject.OnSameRow(row))
                {
                    return editorObject;
                }
                Box box = editorObject as Box;
                if (box != null)
                {
                    EditorObject found = box.FindFirstEditorObject(row);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        internal EditorObject FindFirstEditableObject()
        {
            return ObjectList.FindFirstEditableObject();
        }

        internal EditorObject FindEditableObject(string tag, int occ)
        {
            return ObjectList.FindEditableObject(tag, occ);
        }

        /// <summary>
        /// A null document renders nothing. The box's own div is created before its children render
        /// themselves.
        /// </summary>
        internal override void RenderHtml(System.Windows.Forms.HtmlDocument document, int language, string role, EditorMode mode)
        {
            if (document == null)
            {
                return;
            }
            CreateElement(document, "div");
            foreach (EditorObject editorObject in ObjectList)
            {
                editorObject.RenderHtml(document, language, role, mode);
            }
        }

        protected override string Style()
        {
            // Built from the current corners on each call, so moves and expansions show up in the
            // next render.
            return new BoxStyle(Top, Bottom).ToString();
        }
    }
}
