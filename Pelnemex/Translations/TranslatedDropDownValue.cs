/*
 * Pairs a value with its display text: the translator's entry for the value's ToString name, or
 * that name itself without a translator.
 */
using Pelnemex.Exceptions;

namespace Pelnemex.Translations
{
    public class TranslatedDropDownValue
    {
        public TranslatedDropDownValue(object valueMember, Translator translations)
        {
            // Null values are rejected; a null translator is accepted and handled below.
            if (valueMember == null)
            {
                throw new TranslationsNullException();
            }

            ValueMember = valueMember;

            if (translations != null)
            {
                DisplayMember = translations[ValueMember.ToString()];
            }
            else
            {
                DisplayMember = valueMember.ToString();
            }
        }

        public string DisplayMember { get; private set; }

        public object ValueMember { get; private set; }
    }
}
