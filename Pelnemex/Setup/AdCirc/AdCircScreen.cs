namespace Pelnemex.Setup.AdCirc
{
    using System;

    /// <summary>
    /// Class for AdCirc screen configuration
    /// </summary>
    [Serializable]
    public class AdCircScreen
    {
        /// <summary>
        /// Changed only through the Name setter, which raises screenChanged.
        /// </summary>
        private string name;
        /// <summary>
        /// Fixed at construction. It may be null, in which case changes are made without notice.
        /// </summary>
        private readonly ScreenChangedDelegate screenChanged;

        /// <summary>
        /// Delegate definition for screen changed
        /// </summary>
        public delegate void ScreenChangedDelegate();

        /// <summary>
        /// Create new object.
        /// </summary>
        /// <param name="description">Description of screen name.</param>
        /// <param name="screenName">The actual screen name.</param>
        /// <param name="objectChanged">Changed delegate handle.</param>
        public AdCircScreen(string description, string screenName, ScreenChangedDelegate objectChanged)
        {
            Description = description;
            // Assigned to the field, not the property, so construction does not raise
            // screenChanged.
            name = screenName;
            screenChanged = objectChanged;
        }

        /// <summary>
        /// Screen Description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Actual screen file name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Assigning the current value again raises no notification.
                if (value != name)
                {
                    name = value;
                    if (screenChanged != null)
                        screenChanged();
                }
            }
        }
    }
}
