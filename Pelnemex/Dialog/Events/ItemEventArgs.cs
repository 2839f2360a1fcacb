namespace Pelnemex.Dialog.Events
{
    using System;

    /// <summary>
    /// An item added to a list.
    /// </summary>
    /// <typeparam name="T">Type of the item</typeparam>
    public class ItemEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Constructor of class ItemEventArgs
        /// </summary>
        /// <param name="item">The item</param>
        public ItemEventArgs(T item)
        {
            // Stored as given: a reference-type item is the same instance the sender holds, and it
            // may be null.
            this.Item = item;
        }

        /// <summary>
        /// The item
        /// </summary>
        public T Item { get; private set; }
    }
}
