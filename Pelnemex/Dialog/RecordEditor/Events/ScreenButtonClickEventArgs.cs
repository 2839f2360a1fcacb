using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// ScreenButtonClickEventArgs
    /// </summary>
    public class ScreenButtonClickEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class ScreenButtonClickEventArgs
        /// </summary>
        /// <param name="id">Button Id</param>
        public ScreenButtonClickEventArgs(string id)
        {
            // Id is stored unchecked and cannot change afterwards.
            Id = id;
        }

        /// <summary>
        /// Button Id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// To string...
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns Id directly, so this yields null when Id is null.
            return Id;
        }
    }
}
