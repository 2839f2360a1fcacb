using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// A field that an ADAPL program changed.
    /// </summary>
    public class FieldChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Value is carried as a string whatever the field type. Occurrence is stored as given,
        /// with no range check. Nothing here can be changed by a handler.
        /// </summary>
        public FieldChangedEventArgs(string database, string tag, int occurrence, string value)
        {
            Database = database;
            Tag = tag;
            Occurrence = occurrence;
            Value = value;
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        public string Database { get; private set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Gets the occurrence.
        /// </summary>
        public int Occurrence { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; private set; }
    }
}
