/*
 * Normaliser for five specific LCIDs. It follows the same steps as the generic normaliser:
 * lowercase only for INDEX_ALPHA, otherwise space collapsing, accent folding, lowercasing and
 * optional stripping. Several letters are handled according to the culture's LCID. CanHandle
 * answers Exact for those LCIDs, which makes the dispatcher stop searching and cache this handler.
 */
using System;
using System.Globalization;
using Pelnemex.Constants;
using Telrarex.Normalization.Properties;

namespace Telrarex.Normalization
{
    internal class NormalizerScandinavia  
    {
        internal static Match CanHandle(CultureInfo culture)
        {
            int lcid = culture.LCID;
            if (lcid != 2077 && lcid != 1053 && lcid != 1044 && lcid != 2068 && lcid != 1030) return Match.None;
            return Match.Exact;
        }
        internal static string Normalize(CultureInfo lang, string text, Method method)
        {
            // Read once; drives the per-letter choices for the diaeresis, slashed O and Ae cases
            // in the switch below.
            int lcid = lang.LCID;
            if ((method & Method.INDEX_ALPHA) == Method.INDEX_ALPHA)
            {
                return text.ToLower(lang);
            }
            bool inWhitespace = false;
            System.Text.StringBuilder output = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == ' ')
                {
                    if (!inWhitespace)
                    {
                        output.Append(c);;
                        inWhitespace = true;
                    }
                    continue;
                }

                // Unlike the generic table, codes 196/228, 214/246, 216/248 and 198/230 are
                // handled separately below. Codes 197 and 229 are not listed at all, so they reach
                // the default branch and are only lowercased.
                switch ((int)c)
                {
                    //accented A
                    case 192: case 193: case 194: case 195: 
                    case 224: case 225: case 226: case 227:
                        output.Append('a');
                        break;
                    //accented E
                    case 200: case 201: case 202: case 203: 
                    case 232: case 233: case 234: case 235:
                        output.Append('e');
                        break;
                    //accented I
                    case 204: case 205: case 206: case 207: 
                    case 236: case 237: case 238: case 239: 
                        output.Append('i');
                        break;
                    //accented O
                    case 210: case 211: case 212: case 213: 
                    case 242: case 243: case 244: case 245:
                        output.Append('o');
                        break;
                    //accented U
                    case 217: case 218: case 219: case 220: 
                    case 249: case 250: case 251: case 252:
                        output.Append('u');
                        break;
                    //Y/y with diaeresis
                    case 221: case 253: case 255:
                        output.Append("ij");
                        break;
                    //accented C
                    case 199: case 231:
                        output.Append('c');
                        break;
                    //accented N
                    case 209: case 241:
                        output.Append('n');
                        break;
                    //OE
                    case 338: case 339:
                        output.Append("oe");
                        break;
                    //A with diaeresis
                    case 196: case 228:
                        // For LCIDs 1044, 2068 and 1030 the letter is folded to 'a'; for any other
                        // LCID it is kept and lowercased with the culture, so the uppercase form
                        // becomes its lowercase form.
                        output.Append(lcid == 1044 ? 'a' : lcid == 2068 ? 'a' : lcid == 1030 ? 'a' : Char.ToLower(c, lang));
                        break;
                    //O with diaeresis
                    case 214: case 246:
                        // Same LCID rule as the A case above, folding to 'o'.
                        output.Append(lcid == 1044 ? 'o' : lcid == 2068 ? 'o' : lcid == 1030 ? 'o' : Char.ToLower(c, lang));
                        break;
                    //accented Ø
                    case 216: case 248:
                        // For 2077 and 1053 the letter becomes "oe"; for any other LCID the
                        // character is appended as given, without lowercasing.
                        output.Append(lcid == 2077 || lcid == 1053 ? "oe" : c.ToString());
                        break;
                    //Ae
                    case 198: case 230:
                        // Same LCID split as the case above, producing "ae" for 2077 and 1053.
                        output.Append(lcid == 2077 || lcid == 1053 ? "ae" : c.ToString());
                        break;
                    default:
                        output.Append(Char.ToLower(c, lang));
                        break;
                }
                inWhitespace = false;
            }
            if ((method & Method.Stripped) == Method.Stripped)
            {
                foreach (string c in FreeText.SeparatorsAndConcatenators) output.Replace(c, string.Empty);
            }
            // Trim drops the single edge space left by collapsing, so " Æble " under 2077 yields
            // "aeble".
            return output.ToString().Trim();
        }        
    }
}
