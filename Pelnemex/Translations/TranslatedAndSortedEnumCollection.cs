/*
 * Builds drop-down entries for every value of an enum type, each with translated display text,
 * then orders them by that text.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Translations
{
    /// <summary>
    /// A SortedList made of Enums.
    /// </summary>
    public class TranslatedAndSortedEnumCollection: List<TranslatedDropDownValue>
    {
        public TranslatedAndSortedEnumCollection(Type enumType, Translator translations)
        {
            foreach (object value in Enum.GetValues(enumType))
            {
                Add(new TranslatedDropDownValue(value, translations));
            }

            Sort(Compare);
        }

        private int Compare(TranslatedDropDownValue a, TranslatedDropDownValue b)
        {
            // Ordinal comparison orders by character code, so "Zebra" sorts before "apple".
            return string.Compare(a.DisplayMember, b.DisplayMember, StringComparison.Ordinal);
        }
    }
}
