namespace Pelnemex.Dialog.Events
{
    using System;
    using System.Collections.Generic;
    using Pelnemex.Setup.Database;

    /// <summary>
    /// Fields selected together, e.g. in a field list dialog.
    /// </summary>
    public class MultipleFieldsSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class MultipleFieldsSelectedEventArgs
        /// </summary>
        /// <param name="fieldInfoList">The selected fields</param>
        public MultipleFieldsSelectedEventArgs(IList<FieldInfo> fieldInfoList)
        {
            // The list is kept by reference, not copied, so later changes by the sender show
            // through; null is accepted.
            this.FieldInfoList = fieldInfoList;
        }

        /// <summary>
        /// The selected fields
        /// </summary>
        public IList<FieldInfo> FieldInfoList { get; private set; }
    }
}
