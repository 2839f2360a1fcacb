using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// EditModeChangingEventArgs
    /// </summary>
    public class EditModeChangingEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class EditModeChangingEventArgs
        /// </summary>
        /// <param name="oldMode">old Edit Mode</param>
        /// <param name="newMode">New Edit Mode</param>
        public EditModeChangingEventArgs(EditorMode oldMode, EditorMode newMode)
        {
            // Both modes are fixed once set here. Cancel is the only settable property.
            OldMode = oldMode;
            NewMode = newMode;
            // Cancel starts false, so a handler must set it to true to object to the mode change.
            Cancel = false;
        }

        /// <summary>
        /// Old Edit Mode
        /// </summary>
        public EditorMode OldMode { get; private set; }

        /// <summary>
        /// New Edit Mode
        /// </summary>
        public EditorMode NewMode { get; private set; }

        /// <summary>
        /// Cancel
        /// </summary>
        public bool Cancel { get; set; }
    }
}
