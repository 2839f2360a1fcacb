/*
 * Compares two list view items whose Tag holds a RecordLock, for sorting lock rows by one chosen
 * column. CurrentSortColumn picks the primary key, and ties fall back to the item text (ordinal,
 * case-insensitive) and then the record number. SortDirection multiplies the final result, so 1
 * keeps ascending order and -1 reverses it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Pelnemex.Setup;

namespace Pelnemex.Dialog.RecordLocks
{
    class LockComparer : IComparer
    {
        /// <summary>
        /// Starts with no known column, which selects the text-only default branch, and with
        /// direction -1, so that sort runs descending.
        /// </summary>
        internal LockComparer()
        {
            CurrentSortColumn = -1;
            SortDirection = -1;
        }

        /// <summary>
        /// Explicit comparisons return exactly -1, 0 or 1, and avoid subtracting two longs, which
        /// could overflow.
        /// </summary>
        private static int CompareRecno(long priref1, long priref2)
        {
            // Compare records numbers
            if(priref1 > priref2)
                return (1);
            if(priref1 < priref2)
                return (-1);
            return (0);
        }

        public int Compare(object x, object y)
        {
            int returnval;
            // Both arguments must be ListViewItem with a RecordLock Tag; otherwise the cast throws
            // InvalidCastException.
            var list1 = (ListViewItem)x;
            var recordLock1 = (RecordLock)list1.Tag;
            var list2 = (ListViewItem)y;
            var recordLock2 = (RecordLock)list2.Tag;
            // Each column sorts on its own key first and uses the others only to break ties. For
            // example, with column 1 and direction 1, Priref 5 against 7 gives -1 whatever the
            // text is.
            switch(CurrentSortColumn)
            {
                case 0: // Database column sort
                    returnval =
                        String.Compare(list1.Text, list2.Text,
                            StringComparison.OrdinalIgnoreCase);
                    if(returnval == 0)
                        returnval = CompareRecno(recordLock1.Priref, recordLock2.Priref);
                    break;

                case 1: // PRIREF column sort
                    returnval = CompareRecno(recordLock1.Priref, recordLock2.Priref);
                    if(returnval == 0)
                        returnval =
                            String.Compare(list1.Text, list2.Text,
                                StringComparison.OrdinalIgnoreCase);
                    break;

                case 2: // Process column sort
                    returnval =
                        String.Compare(recordLock1.ProcessId, recordLock2.ProcessId,
                            StringComparison.OrdinalIgnoreCase);
                    if(returnval == 0)
                    {
                        returnval =
                            String.Compare(list1.Text, list2.Text,
                                StringComparison.OrdinalIgnoreCase);
                        if(returnval == 0)
                            returnval = CompareRecno(recordLock1.Priref, recordLock2.Priref);
                    }
                    break;

                case 3: // Lock date column sort
                    returnval = recordLock1.LockDateTime.CompareTo(recordLock2.LockDateTime);
                    if(returnval == 0)
                    {
                        returnval =
                            String.Compare(list1.Text, list2.Text,
                                StringComparison.OrdinalIgnoreCase);
                        if(returnval == 0)
                            returnval = CompareRecno(recordLock1.Priref, recordLock2.Priref);
                    }
                    break;

                default:
                    returnval =
                        String.Compare(list1.Text, list2.Text,
                            StringComparison.OrdinalIgnoreCase);
                    break;
            }
            // Applies the direction once, after all tie-breaking. A direction of 0 would make
            // every pair compare equal.
            return returnval * SortDirection;
        }

        public int CurrentSortColumn { get; set; }

        public int SortDirection { get; set; }
    }
}
