namespace Pelnemex.Dialog.Events
{
    using System;
    using Pelnemex.Setup.Database;

    /// <summary>
    /// A field checked or unchecked in a field selection.
    /// </summary>
    public class FieldSelectEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class FieldSelectEventArgs
        /// </summary>
        /// <param name="fieldInfo">The field</param>
        /// <param name="selected">Whether the field is now selected</param>
        public FieldSelectEventArgs(FieldInfo fieldInfo, bool selected)
        {
            // Neither value is checked. A null field is stored as given, so handlers must allow
            // for it.
            this.FieldInfo = fieldInfo;
            this.Selected = selected;
        }

        /// <summary>
        /// The field
        /// </summary>
        public FieldInfo FieldInfo { get; private set; }

        /// <summary>
        /// Whether the field is now selected
        /// </summary>
        public bool Selected { get; private set; }
    }
}
