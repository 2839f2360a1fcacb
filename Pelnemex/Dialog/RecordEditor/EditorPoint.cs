/*
 * Holds a row and column position where only the row can change. It raises PointChanged when the
 * row changes, and the comparison operators order positions by row alone.
 */
using System;
using System.Globalization;

namespace Pelnemex.Dialog.RecordEditor
{
    class EditorPoint
    {
        int row;
        readonly int col;

        internal EditorPoint(int row, int col)
        {
            this.row = row;
            this.col = col;
        }

        internal event EventHandler PointChanged;

        internal int Row
        {
            get
            {
                return row;
            }
            set
            {
                // Setting the same value raises nothing. PointChanged fires only on a real change,
                // after the field is updated, so handlers read the new row.
                if (value != row)
                {
                    row = value;
                    if (PointChanged != null)
                    {
                        PointChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        internal int Col
        {
            get
            {
                return col;
            }
        }

        public override string ToString()
        {
            return "(" + row.ToString(CultureInfo.InvariantCulture) + "," + col.ToString(CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Ordering looks only at Row, so (3,1) and (3,9) compare as neither less nor greater. A
        /// null operand throws.
        /// </summary>
        public static bool operator <(EditorPoint a, EditorPoint b)
        {
            return (a.Row < b.Row);
        }

        public static bool operator >(EditorPoint a, EditorPoint b)
        {
            return (a.Row > b.Row);
        }

        public static bool operator >=(EditorPoint a, EditorPoint b)
        {
            return (a.Row >= b.Row);
        }

        public static bool operator <=(EditorPoint a, EditorPoint b)
        {
            return (a.Row <= b.Row);
        }
    }
}
