using System;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// FiledEnterEventArgs
    /// </summary>
    public class FieldEnterEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class FieldEnterEventArgs
        /// </summary>
        /// <param name="tag">Tag</param>
        /// <param name="occurrence">Occurrence</param>
        /// <param name="inputPossible">Input possible</param>
        /// <param name="repeatable">Repeatable</param>
        /// <param name="canZoom">Zomm possible</param>
        /// <param name="fieldInfo">Field information</param>
        public FieldEnterEventArgs(string tag, int occurrence, bool inputPossible, bool repeatable, bool canZoom, FieldInfo fieldInfo)
        {
            // All six values are read-only once stored, and there is no Cancel flag, so a handler
            // cannot veto entering the field through these args. Compare FieldExitEventArgs, which
            // does carry Cancel. No value is checked here.
            Tag = tag;
            Occurrence = occurrence;
            InputPossible = inputPossible;
            Repeatable = repeatable;
            CanZoom = canZoom;
            FieldInfo = fieldInfo;
        }

        /// <summary>
        /// Tag
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Occurrence
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Input Possible
        /// </summary>
        public bool InputPossible { get; private set; }

        /// <summary>
        /// Repeatable
        /// </summary>
        public bool Repeatable { get; private set; }

        /// <summary>
        /// Zoom possible
        /// </summary>
        public bool CanZoom { get; private set; }
        
        /// <summary>
        /// Fieldinfo
        /// </summary>
        public FieldInfo FieldInfo { get; private set; }
    }
}
