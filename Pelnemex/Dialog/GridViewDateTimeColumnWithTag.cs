/*
 * Adds a Tag property to the Telerik grid date-time column so any object can be attached to the
 * column.
 */
namespace Pelnemex.Dialog
{
    using Telerik.WinControls.UI;

    public class GridViewDateTimeColumnWithTag : GridViewDateTimeColumn
    {
        #region Constructors

        public GridViewDateTimeColumnWithTag()
            : base()
        {
        }
        #endregion

        public object Tag { get; set; }
    }
}
