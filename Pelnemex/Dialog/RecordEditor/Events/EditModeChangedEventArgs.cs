using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// EditModeChangedEventArgs
    /// </summary>
    public class EditModeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class EditModeChangedEventArgs
        /// </summary>
        /// <param name="newMode">New Edit Mode</param>
        public EditModeChangedEventArgs(EditorMode newMode)
        {
             // NewMode is fixed here. Unlike EditModeChangingEventArgs, these args carry no Cancel
             // flag.
             NewMode = newMode;
        }

        /// <summary>
        /// New Edit Mode
        /// </summary>
        public EditorMode NewMode { get; private set; }
    }
}
