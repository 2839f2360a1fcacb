/*
 * Fallback normaliser that any culture can use: CanHandle always answers Partial. Normalize either
 * only lowercases (INDEX_ALPHA) or folds accented letters to plain ones, collapses runs of spaces
 * and lowercases the rest, optionally stripping separators and concatenators.
 */
using System;
using System.Globalization;
using Pelnemex.Constants;
using Telrarex.Normalization.Properties;

namespace Telrarex.Normalization
{
    internal class NormalizerGeneric 
    {
        /// <summary>
        /// Registered last in the dispatcher, so any earlier handler with a Partial or Exact match
        /// is chosen instead of this one.
        /// </summary>
        internal static Match CanHandle(CultureInfo culture)
        {
            return Match.Partial;
        }

        internal static string Normalize(CultureInfo lang, string text, Method method)
        {
            // INDEX_ALPHA returns only the culture-lowercased text, with no accent folding, space
            // collapsing, stripping or trimming.
            if ((method & Method.INDEX_ALPHA) == Method.INDEX_ALPHA)
            {
                return text.ToLower(lang);
            }

            // Only the space character is collapsed; tabs and line breaks reach the default branch
            // and are kept. Any other character resets inWhitespace.
            bool inWhitespace = false;
            System.Text.StringBuilder output = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == ' ')
                {
                    if (!inWhitespace)
                    {
                        output.Append(c);
                        inWhitespace = true;
                    }
                    continue;
                }

                // Folded letters come out already lowercase, so both cases of each pair map to the
                // same text; for example, "Café" becomes "cafe".
                switch ((int)c)
                {
                    //accented A
                    case 192: case 193: case 194: case 195: case 196: case 197: 
                    case 224: case 225: case 226: case 227: case 228: case 229: 
                        output.Append("a");
                        break;
                    //accented E
                    case 200: case 201: case 202: case 203: 
                    case 232: case 233: case 234: case 235:
                        output.Append("e");
                        break;
                    //accented I
                    case 204: case 205: case 206: case 207: 
                    case 236: case 237: case 238: case 239: 
                        output.Append("i");
                        break;
                    //accented O
                    case 210: case 211: case 212: case 213: case 214: 
                    case 242: case 243: case 244: case 245: case 246:
                        output.Append("o");
                        break;
                    //accented U
                    case 217: case 218: case 219: case 220: 
                    case 249: case 250: case 251: case 252: 
                        output.Append("u");
                        break;
                    //Y/y with diaeresis
                    case 221: case 253: case 255:
                        output.Append("ij");
                        break;
                    //accented C
                    case 199: case 231:
                        output.Append("c");
                        break;
                    //accented N
                    case 209: case 241:
                        output.Append("n");
                        break;
                    //Ae
                    case 198: case 230:
                        output.Append("ae");
                        break;
                    //Oe
                    case 216: case 248: case 338: case 339:
                        output.Append("oe");
                        break;
                    default:
                        output.Append(Char.ToLower(c, lang));
                        break;
                }
                inWhitespace = false;
            }
            // Runs after folding; since the separator list contains a space, stripping also joins
            // words, so "a-b c" becomes "abc".
            if ((method & Method.Stripped) == Method.Stripped)
            {
                foreach (string c in FreeText.SeparatorsAndConcatenators) output.Replace(c, string.Empty);
            }
            // Trim removes the single leading or trailing space that collapsing may leave, so "
            // Crème " yields "creme".
            return output.ToString().Trim();
        }
    }
}
