namespace Pelnemex.Setup.AdCirc
{
    using System;

    /// <summary>
    /// Class for RFID tagging configuration
    /// </summary>
    public class TagInfo
    {
        private string tag;
        /// <summary>
        /// Fixed at construction. It may be null, in which case changes are made without notice.
        /// </summary>
        private readonly TagChangedDelegate tagChanged;

        /// <summary>
        /// Delegate definition for tag changed
        /// </summary>
        public delegate void TagChangedDelegate();

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="description">Description of tag name.</param>
        /// <param name="tag">The actual tag.</param>
        /// <param name="tagChanged">Changed delegate handle.</param>
        public TagInfo(string description, string tag, TagChangedDelegate tagChanged)
        {
            Description = description;
            // Assigned to the field, so construction does not raise tagChanged.
            this.tag = tag;
            this.tagChanged = tagChanged;
        }

        /// <summary>
        /// Tag Description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Actual tag.
        /// </summary>
        public string Tag
        {
            get { return tag; }
            set
            {
                // Assigning the current tag again raises no notification.
                if (value != tag)
                {
                    tag = value;
                    if (tagChanged != null)
                        tagChanged();
                }
            }
        }
    }
}
