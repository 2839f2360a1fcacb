namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class to hold a list of <see cref="TagInfo"/> in an ordered manner.
    /// </summary>
    public class TagList : List<TagInfo>
    {
        /// <summary>
        /// Event handler for when the list changes.
        /// </summary>
        public EventHandler ListChanged { get; set; }
    }
}
