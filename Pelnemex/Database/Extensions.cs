using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Pelnemex.Database
{
    public static class Extensions
    {
        public static string NormaliseRtf(this string data)
        {
            // Only text starting with "{\rtf" is converted to plain text; other text is returned
            // unchanged. A null string throws.
            if (data.StartsWith(@"{\rtf"))
            {
                using (var rtf = new RichTextBox{Rtf = data})
                    return rtf.Text;
            }
            return data;
        }

        /// <summary>
        /// Whether a text matches a pattern in which '*' stands for any characters and '?' for one character.
        /// </summary>
        public static bool Match(this string text, string pattern, bool caseSensitive = true)
        {
            // Escaping first keeps other characters literal. "a*.txt" becomes "^a.*\.txt$",
            // matching the whole text.
            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            // Singleline lets '*' span line breaks. Null text is matched as empty.
            return Regex.IsMatch(text ?? string.Empty, regex, caseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }
    }
}
