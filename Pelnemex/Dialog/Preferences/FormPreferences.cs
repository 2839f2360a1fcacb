using System;
using System.Windows.Forms;

namespace Pelnemex.Dialog.Preferences
{
    /// <summary>
    /// Base of the preferences a form keeps between sessions.
    /// </summary>
    [Serializable]
    public class PelnemexFormPreferences
    {
    }

    /// <summary>
    /// Preferences of a list view.
    /// </summary>
    [Serializable]
    public class ListViewPreference
    {
    }

    /// <summary>
    /// Preferences of the field list dialog.
    /// </summary>
    [Serializable]
    public class FieldListDialogPreferences
    {
    }

    /// <summary>
    /// Visibility and width of a grid column, found by its field name.
    /// </summary>
    [Serializable]
    public class ColumnSetting
    {
        #region 1. Constructors

        /// <summary>
        /// A public parameterless constructor has to be written out because declaring the other
        /// constructor removes the default one. Serializers that create the object first and then
        /// set its properties need it.
        /// </summary>
        public ColumnSetting()
        {
        }

        /// <summary>
        /// Takes the setting of a column.
        /// </summary>
        /// <param name="column">The column</param>
        public ColumnSetting(DataGridViewColumn column)
        {
            // The column's Name is kept, not its header text. Settings are matched back to columns
            // by this name.
            this.Field = column.Name;
            this.Visible = column.Visible;
            this.Width = column.Width;
        }

        #endregion

        #region 2. Properties

        /// <summary>
        /// Name of the column's field
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Whether the column is shown
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Width of the column
        /// </summary>
        public int Width { get; set; }

        #endregion
    }
}
