/*
 * Keeps a list with the most recently used item first, capped at a set length that is ten by
 * default, and matches items by their ToString text without regard to case. Only AddItem applies
 * the cap and raises ItemAdded; Add and Insert inherited from List do neither.
 */
namespace Pelnemex.Dialog
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Pelnemex.Dialog.Events;

    [Serializable]
    public class MostRecentlyUsed<T> : List<T>
    {
        private readonly int maxValue = 10;

        public MostRecentlyUsed()
        {
        }

        public MostRecentlyUsed(int maxValue)
        {
            this.maxValue = maxValue;
        }

        public void AddItem(T item)
        {
            // A null item is ignored and raises no event.
            if (item != null)
            {
                int ndx = 0;
                bool found = false;

                foreach (var i in this)
                {
                    // Because items match by text, a new instance whose text equals a stored one
                    // moves the stored instance to the front instead of replacing it.
                    if (string.Compare(i.ToString(), item.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        found = true;
                        // The loop breaks before the list is changed, so the enumerator never sees
                        // a modified list.
                        break;
                    }
                    ndx++;
                }

                if (found)
                {
                    if (ndx > 0)
                    {
                        T it = this[ndx];
                        this.RemoveAt(ndx);
                        this.Insert(0, it);
                    }
                }
                else
                {
                    this.Insert(0, item);

                    // Example: with the default cap, adding an eleventh distinct item inserts it
                    // at index 0 and then removes index 10, the oldest entry.
                    while (this.Count > maxValue)
                    {
                        this.RemoveAt(maxValue);
                    }
                }

                // ItemAdded fires whether the item was new or only moved, and it carries the item
                // that was passed in, not the stored one.
                if (this.ItemAdded != null)
                {
                    this.ItemAdded(this, new ItemEventArgs<T>(item));
                }
            }
        }

        public event EventHandler<ItemEventArgs<T>> ItemAdded;

        public T Find(string itemName)
        {
            int ndx = 0;

            foreach (var i in this)
            {
                if (string.Compare(itemName, i.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The list is changed inside the foreach, which works only because the method
                    // returns right afterwards, before the enumerator moves on.
                    if (ndx > 0)
                    {
                        T it = i;
                        this.RemoveAt(ndx);
                        this.Insert(0, it);
                    }

                    return i;
                }

                ndx++;
            }

            // With no match, the default value of T is returned; a successful Find moves the item
            // to the front but raises no event.
            return default(T);
        }
    }
}
