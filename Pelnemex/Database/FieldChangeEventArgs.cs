using System;
using Pelnemex.Setup.Database;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event argument related to when a field has changed value 
    /// </summary>
	public class FieldChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FieldChangeEventArgs(FieldInfo fieldInfo, int occ, string oldValue, string newValue)
        {
            // All values are fixed at construction. Only the public Cancel field can be changed by
            // handlers to reject the change.
            FieldInfo = fieldInfo;
            Occ = occ;
            OldValue = oldValue;
            NewValue = newValue;
        }
        /// <summary>
        /// FieldInfo
        /// </summary>	
	    public FieldInfo FieldInfo  { get; private set; }
        /// <summary>
        /// Occ
        /// </summary>	
        public int Occ { get; private set; }
        /// <summary>
        /// OldValue
        /// </summary>	
        public string OldValue { get; private set; }
        /// <summary>
        /// NewValue
        /// </summary>	
        public string NewValue { get; private set; }

        /// <summary>
        /// Cancel this operation by setting this value
        /// </summary>
        public bool Cancel;
    }
}
