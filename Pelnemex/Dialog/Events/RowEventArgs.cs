namespace Pelnemex.Dialog.Events
{
    using System;

    /// <summary>
    /// A number of rows by which a screen object moves or a box grows.
    /// </summary>
    public class RowEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class RowEventArgs
        /// </summary>
        /// <param name="rows">Number of rows (negative: upwards or smaller)</param>
        public RowEventArgs(int rows)
        {
            // The sign is kept as given: negative means upwards or smaller, and zero is not
            // rejected.
            this.Rows = rows;
        }

        /// <summary>
        /// Number of rows
        /// </summary>
        public int Rows { get; private set; }
    }
}
