using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// Defines how fault numbers are assigned
    /// </summary>
    [SerializableAttribute]
    [DataContract]
    public enum AutomaticNumberAssignmentType
    {
        /// <summary>
        /// If you're seeing this, something broke.
        /// </summary>
        [Description("Undefined")]
        [EnumMember]
        Undefined = 0,
        /// <summary>
        /// Numbers are automatically assigned sequentially.
        /// </summary>
        [Description("Assigned Automatically")]
        [EnumMember]
        FullyAutomatic = 1,

        /// <summary>
        /// Numbers can be either assigned automatically or manually, starting at the bottom of the sequence (after the last one assigned).
        /// </summary>
        [Description("Assigned Automatically and Manually")]
        [EnumMember]
        AllowManual = 2
    }
}
