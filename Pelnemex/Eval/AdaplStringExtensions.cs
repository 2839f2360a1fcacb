using System.Globalization;
using System.Text;

namespace Pelnemex.Eval
{
    /// <summary>
    /// String functions of ADAPL.
    /// </summary>
    public static class AdaplStringExtensions
    {
        /// <summary>
        /// The string repeated count times (string$); empty for a count below 1.
        /// </summary>
        public static string Repeat(this string text, int count)
        {
            var builder = new StringBuilder();
            // A count of 0 or below skips the loop, so the result is empty.
            for (var i = 0; i < count; i++)
            {
                builder.Append(text);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The string without its diacritics (cvt$ with the accent option): é becomes e.
        /// </summary>
        public static string StripAccents(this string text)
        {
            var builder = new StringBuilder();
            // FormD splits é into e and a combining accent. Dropping the non-spacing marks leaves
            // the base letters, and FormC then recomposes the rest. A letter with no
            // decomposition, such as ø, stays as it is.
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
