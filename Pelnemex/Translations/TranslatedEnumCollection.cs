/*
 * Builds translated drop-down entries for each value of an enum type, left in Enum.GetValues
 * order: by underlying value, not display text.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Translations
{
    /// <summary>
    /// A List made of Enums.
    /// </summary>
    public class TranslatedEnumCollection: List<TranslatedDropDownValue>
    {
        public TranslatedEnumCollection(Type enumType, Translator translations)
        {
            foreach (object value in Enum.GetValues(enumType))
            {
                Add(new TranslatedDropDownValue(value, translations));
            }
        }
    }
}
