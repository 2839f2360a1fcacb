using System;

namespace Pelnemex.AddOn
{
    /// <summary>
    /// Asks how many records hold a value in a field; the handler gives the count.
    /// </summary>
    public class ValueCountEventArgs : EventArgs
    {
        /// <summary>
        /// The four inputs are read-only. Count starts at 0 and stays 0 unless a handler sets it.
        /// </summary>
        public ValueCountEventArgs(string database, string dataset, string tag, string value)
        {
            Database = database;
            Dataset = dataset;
            Tag = tag;
            Value = value;
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        public string Database { get; private set; }

        /// <summary>
        /// Gets the dataset.
        /// </summary>
        public string Dataset { get; private set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        public int Count { get; set; }
    }
}
