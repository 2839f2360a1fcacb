using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// Sets maintenance log order
    /// </summary>
    [SerializableAttribute]
    [DataContract]
    public enum SortOrderType
    {
        /// <summary>
        /// If you're seeing this, something broke.
        /// </summary>
        [Description("Undefined")]
        [EnumMemberAttribute]
        Undefined = 0,

        /// <summary>
        /// No sorting.
        /// </summary>
        [Description("Unsorted")]
        [EnumMemberAttribute]
        Unsorted = 1,

        /// <summary>
        /// List items in ascending order.
        /// </summary>
        [Description("Ascending")]
        [EnumMemberAttribute]
        Ascending = 2,

        /// <summary>
        /// List items in descending order.
        /// </summary>
        [Description("Descending")]
        [EnumMemberAttribute]
        Descending = 3
    }
}
