/*
 * Adds a Tag property to the Telerik grid text box column so any object can be attached to the
 * column.
 */
namespace Pelnemex.Dialog
{
    using Telerik.WinControls.UI;

    public class GridViewTextBoxColumnWithTag : GridViewTextBoxColumn
    {
        #region Constructors

        public GridViewTextBoxColumnWithTag()
            : base()
        {
        }
        #endregion

        public object Tag { get; set; }
    }
}
