/*
 * Computes two phonetic keys for a word: the constructor upper-cases and trims it, sets the
 * slavoGermanic flag and runs Encode, which walks the letters left to right and hands each to a
 * switch case or to EncodeC, EncodeG, EncodeJ, EncodeS, EncodeT or EncodeW. Every branch appends
 * codes to both builders through Add and yields the index of the next unread letter, so one branch
 * may consume a cluster such as "TION". The loop stops once both builders hold four characters or
 * the word ends, and longer builders are cut to four afterwards. For "SMITH" the keys come out
 * "SM0" and "XMT".
 */
namespace Pelnemex.Stemming
{
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Double Metaphone phonetic key of a word, after the algorithm published by Lawrence Philips.
    /// A word gets a primary key and, where its pronunciation is ambiguous (e.g. Germanic, Slavic,
    /// Spanish or Italian spellings), an alternate key; both at most four characters long.
    /// Used for phonetic searches on the dmp_primary/dmp_secondary index columns.
    /// </summary>
    public class DoubleMetaphone
    {
        /// <summary>
        /// Encode stops only when both builders reach this length, so one key may run past four
        /// characters before Truncate cuts it.
        /// </summary>
        private const int MaxKeyLength = 4;

        /// <summary>
        /// For these starts Encode begins at index 1, so "KNIGHT" yields "NT".
        /// </summary>
        private static readonly string[] SilentStarts = { "GN", "KN", "PN", "WR", "PS" };

        private readonly StringBuilder primary = new StringBuilder();
        private readonly StringBuilder alternate = new StringBuilder();
        private readonly string word;
        private readonly bool slavoGermanic;

        /// <summary>
        /// Computes the Double Metaphone keys of <paramref name="word"/>.
        /// </summary>
        /// <param name="word">The word to encode.</param>
        public DoubleMetaphone(string word)
        {
            // Only outer spaces are trimmed: rules look for inner ones in "VAN ", "SAN " or " C",
            // and Encode otherwise skips a space. A null word becomes empty, giving an empty
            // PrimaryKey and a null AlternateKey.
            this.word = (word ?? string.Empty).Trim().ToUpperInvariant();
            // True for any word with W or K, such as "KOWALSKI"; it changes the Z, GN, GLI,
            // SIO/SIA, J and final R rules.
            slavoGermanic = this.word.IndexOf('W') >= 0 || this.word.IndexOf('K') >= 0 || this.word.Contains("CZ") || this.word.Contains("WITZ");
            Encode();
            PrimaryKey = Truncate(primary);
            var alternateKey = Truncate(alternate);
            // "BOB" gives "PP" on both sides, so AlternateKey is null.
            AlternateKey = alternateKey == PrimaryKey ? null : alternateKey;
        }

        /// <summary>
        /// Gets the primary phonetic key (at most four characters).
        /// </summary>
        public string PrimaryKey { get; }

        /// <summary>
        /// Gets the alternate phonetic key (at most four characters), or null when the word has none
        /// other than the primary key.
        /// </summary>
        public string AlternateKey { get; }

        private static string Truncate(StringBuilder key)
        {
            return key.Length > MaxKeyLength ? key.ToString(0, MaxKeyLength) : key.ToString();
        }

        private char At(int index)
        {
            // Outside the word '\0' matches no letter and is not a vowel, so lookbehind and
            // lookahead need no bounds checks.
            return index >= 0 && index < word.Length ? word[index] : '\0';
        }

        /// <summary>
        /// A window that runs off either end is a non-match, so callers pass i - 2 or i + 4 freely;
        /// Is(-1, 3, ...) at i = 0 is false.
        /// </summary>
        private bool Is(int start, int length, params string[] options)
        {
            if (start < 0 || start + length > word.Length)
                return false;
            var part = word.Substring(start, length);
            // Whole-window exact match; an option whose length differs from length never matches.
            return options.Any(option => option == part);
        }

        private static bool IsVowel(char c)
        {
            return "AEIOUY".IndexOf(c) >= 0;
        }

        /// <summary>
        /// True only for words starting "VAN ", "VON " or "SCH".
        /// </summary>
        private bool Germanic => Is(0, 4, "VAN ", "VON ") || Is(0, 3, "SCH");

        /// <summary>Appends to both keys; <paramref name="alt"/> null means the same as <paramref name="main"/>, "" means nothing.</summary>
        private void Add(string main, string alt = null)
        {
            primary.Append(main);
            alternate.Append(alt ?? main);
        }

        /// <summary>Appends <paramref name="code"/> and returns the next index, skipping one of <paramref name="doubles"/> after the letter.</summary>
        private int Single(int i, string code, params string[] doubles)
        {
            Add(code);
            // For "HOBBS", the B at index 2 appends P and returns 4, so the second B adds nothing.
            return Is(i + 1, 1, doubles) ? i + 2 : i + 1;
        }

        private void Encode()
        {
            var last = word.Length - 1;
            var i = Is(0, 2, SilentStarts) ? 1 : 0;

            // Every case and helper returns an index larger than i, which is what ends the loop.
            while (i <= last && (primary.Length < MaxKeyLength || alternate.Length < MaxKeyLength))
            {
                switch (word[i])
                {
                    case 'A': case 'E': case 'I': case 'O': case 'U': case 'Y':
                        // Vowels (Y included) add nothing except at the start, where any becomes
                        // "A": "ANNE" gives "AN".
                        if (i == 0)
                            Add("A");
                        i++;
                        break;
                    case 'B': i = Single(i, "P", "B"); break;
                    case 'Ç': Add("S"); i++; break;
                    case 'C': i = EncodeC(i); break;
                    case 'D':
                        if (Is(i, 2, "DG"))
                        {
                            // In "EDGE" the D at 1 adds J and jumps to 4, consuming D, G and E.
                            if (Is(i + 2, 1, "I", "E", "Y")) { Add("J"); i += 3; }     // edge
                            else { Add("TK"); i += 2; }                                 // edgar
                        }
                        else
                            i = Single(i, "T", "T", "D");
                        break;
                    case 'F': i = Single(i, "F", "F"); break;
                    case 'G': i = EncodeG(i); break;
                    // In "JOHN" the H follows O but precedes N, so it is skipped; in "AHA" it adds
                    // H and also consumes the second A.
                    case 'H':
                        // keep only if first or after a vowel, and before a vowel
                        if ((i == 0 || IsVowel(At(i - 1))) && IsVowel(At(i + 1))) { Add("H"); i += 2; }
                        else i++;
                        break;
                    case 'J': i = EncodeJ(i); break;
                    case 'K': i = Single(i, "K", "K"); break;
                    case 'L':
                        // For "CABRILLO" the first L sits at length minus 3 and "ILLO" matches, so
                        // only the primary gets L; i += 2 consumes the second L.
                        if (At(i + 1) == 'L')
                        {
                            // Spanish "cabrillo", "gallegos": L only in the primary key
                            var spanish = (i == word.Length - 3 && Is(i - 1, 4, "ILLO", "ILLA", "ALLE"))
                                || ((Is(last - 1, 2, "AS", "OS") || Is(last, 1, "A", "O")) && Is(i - 1, 4, "ALLE"));
                            Add("L", spanish ? "" : null);
                            i += 2;
                        }
                        else { Add("L"); i++; }
                        break;
                    // In "DUMB" the M at 2 ends "UMB" with B last, so i += 2 drops the B.
                    case 'M':
                        Add("M");
                        // "dumb", "thumb", "dumber"
                        i += At(i + 1) == 'M' || (Is(i - 1, 3, "UMB") && (i + 1 == last || Is(i + 2, 2, "ER"))) ? 2 : 1;
                        break;
                    case 'N': i = Single(i, "N", "N"); break;
                    case 'Ñ': Add("N"); i++; break;
                    case 'P':
                        if (At(i + 1) == 'H') { Add("F"); i += 2; }
                        else i = Single(i, "P", "P", "B");                             // campbell, raspberry
                        break;
                    case 'Q': i = Single(i, "K", "Q"); break;
                    case 'R':
                        // French "rogier": R only in the alternate key
                        var french = i == last && !slavoGermanic && Is(i - 2, 2, "IE") && !Is(i - 4, 2, "ME", "MA");
                        // For "ROGIER" the final R follows "IE" with "OG" before it, so only the
                        // alternate gets R.
                        Add(french ? "" : "R", "R");
                        i += At(i + 1) == 'R' ? 2 : 1;
                        break;
                    case 'S': i = EncodeS(i); break;
                    case 'T': i = EncodeT(i); break;
                    case 'V': i = Single(i, "F", "V"); break;
                    case 'W': i = EncodeW(i); break;
                    case 'X':
                        if (i == 0) { Add("S"); i++; break; }                         // Xavier
                        // French "breaux": silent at the end
                        if (!(i == last && (Is(i - 3, 3, "IAU", "EAU") || Is(i - 2, 2, "AU", "OU"))))
                            Add("KS");
                        i += Is(i + 1, 1, "C", "X") ? 2 : 1;
                        break;
                    case 'Z':
                        if (At(i + 1) == 'H') { Add("J"); i += 2; break; }            // Chinese "zhao"
                        // The alternate gets TS before "ZO", "ZI" or "ZA", or in a Slavic/Germanic
                        // word when Z is not first and not after T.
                        Add("S", Is(i + 1, 2, "ZO", "ZI", "ZA") || (slavoGermanic && i > 0 && At(i - 1) != 'T') ? "TS" : null);
                        i += At(i + 1) == 'Z' ? 2 : 1;
                        break;
                    // Unhandled characters, such as spaces, digits or other accented letters, are
                    // skipped with no code.
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Rules are checked in order and the first match wins; the returned index is one to three
        /// past i.
        /// </summary>
        private int EncodeC(int i)
        {
            // various Germanic: "bacher", "macher", "chianti"
            if (Is(i, 4, "CHIA") || (i > 1 && !IsVowel(At(i - 2)) && Is(i - 1, 3, "ACH")
                && ((At(i + 2) != 'I' && At(i + 2) != 'E') || Is(i - 2, 6, "BACHER", "MACHER"))))
            {
                Add("K");
                return i + 2;
            }
            if (i == 0 && Is(i, 6, "CAESAR")) { Add("S"); return i + 2; }
            if (Is(i, 2, "CH"))
            {
                if (i > 0 && Is(i, 4, "CHAE")) Add("K", "X");                                  // michael
                else if (i == 0 && (Is(i + 1, 5, "HARAC", "HARIS") || Is(i + 1, 3, "HOR", "HYM", "HIA", "HEM")) && !Is(0, 5, "CHORE"))
                    Add("K");                                                                   // Greek roots: chorus, chemistry
                else if (Germanic || Is(i - 2, 6, "ORCHES", "ARCHIT", "ORCHID") || Is(i + 2, 1, "T", "S")
                    || ((Is(i - 1, 1, "A", "O", "U", "E") || i == 0)
                        && (Is(i + 2, 1, "L", "R", "N", "M", "B", "H", "F", "V", "W", " ") || i + 1 == word.Length - 1)))
                    Add("K");                                                                   // Germanic/Greek 'kh': orchestra, christ
                else if (i > 0 && Is(0, 2, "MC")) Add("K");                                      // McHugh
                else Add("X", i > 0 ? "K" : null);
                return i + 2;
            }
            if (Is(i, 2, "CZ") && !Is(i - 2, 4, "WICZ")) { Add("S", "X"); return i + 2; }   // czerny
            if (Is(i + 1, 3, "CIA")) { Add("X"); return i + 3; }                              // focaccia
            // For "ACCIDENT", C at 1 after an initial A adds "KS" and returns 4, consuming C, C
            // and I.
            if (Is(i, 2, "CC") && !(i == 1 && At(0) == 'M'))                                  // not McClelland
            {
                if (Is(i + 2, 1, "I", "E", "H") && !Is(i + 2, 2, "HU"))                     // bellocchio, not bacchus
                {
                    Add((i == 1 && At(0) == 'A') || Is(i - 1, 5, "UCCEE", "UCCES") ? "KS" : "X"); // accident, succeed / bacci
                    return i + 3;
                }
                Add("K");
                return i + 2;
            }
            if (Is(i, 2, "CK", "CG", "CQ")) { Add("K"); return i + 2; }
            if (Is(i, 2, "CI", "CE", "CY"))                                                   // Italian vs. English
            {
                Add("S", Is(i, 3, "CIO", "CIE", "CIA") ? "X" : null);
                return i + 2;
            }
            Add("K");
            if (Is(i + 1, 2, " C", " Q", " G")) return i + 3;                                 // Mac Caffrey, Mac Gregor
            // A following C, K or Q is consumed unless it begins "CE" or "CI", which must get its
            // own soft reading.
            return Is(i + 1, 1, "C", "K", "Q") && !Is(i + 1, 2, "CE", "CI") ? i + 2 : i + 1;
        }

        /// <summary>
        /// Order matters: GH, GN, GLI, initial soft forms, -GER-/-GY-, front vowels, and last a
        /// hard K that consumes a doubled G.
        /// </summary>
        private int EncodeG(int i)
        {
            // For "LAUGH", G at 3 follows a vowel, no B, H or D lies two to four back, and U after
            // L precedes it, so F is added; H is consumed in every GH case.
            if (At(i + 1) == 'H')
            {
                if (i > 0 && !IsVowel(At(i - 1))) Add("K");
                else if (i == 0) Add(At(i + 2) == 'I' ? "J" : "K");                         // ghislane / ghost
                else if ((i > 1 && Is(i - 2, 1, "B", "H", "D")) || (i > 2 && Is(i - 3, 1, "B", "H", "D")) || (i > 3 && Is(i - 4, 1, "B", "H")))
                { }                                                                         // Parker's rule: hugh, bough, broughton
                else if (i > 2 && At(i - 1) == 'U' && Is(i - 3, 1, "C", "G", "L", "R", "T")) Add("F"); // laugh, cough, tough
                else if (At(i - 1) != 'I') Add("K");
                return i + 2;
            }
            if (At(i + 1) == 'N')
            {
                // For "AGNES", G at 1 after an initial vowel in a non-Slavic word gives "KN" in
                // the primary and "N" in the alternate.
                if (i == 1 && IsVowel(At(0)) && !slavoGermanic) Add("KN", "N");
                else if (!Is(i + 2, 2, "EY") && At(i + 1) != 'Y' && !slavoGermanic) Add("N", "KN");   // not "cagney"
                else Add("KN");
                return i + 2;
            }
            if (Is(i + 1, 2, "LI") && !slavoGermanic) { Add("KL", "L"); return i + 2; }     // tagliaro
            if (i == 0 && (At(i + 1) == 'Y' || Is(i + 1, 2, "ES", "EP", "EB", "EL", "EY", "IB", "IL", "IN", "IE", "EI", "ER")))
            {
                Add("K", "J");                                                              // -ges-, -gep-, -gel-, -gie- at the start
                return i + 2;
            }
            if ((Is(i + 1, 2, "ER") || At(i + 1) == 'Y') && !Is(0, 6, "DANGER", "RANGER", "MANGER")
                && !Is(i - 1, 1, "E", "I") && !Is(i - 1, 3, "RGY", "OGY"))
            {
                Add("K", "J");                                                              // -ger-, -gy-
                return i + 2;
            }
            if (Is(i + 1, 1, "E", "I", "Y") || Is(i - 1, 4, "AGGI", "OGGI"))                // Italian "biaggi"
            {
                if (Germanic || Is(i + 1, 2, "ET")) Add("K");                               // obvious Germanic
                else if (Is(i + 1, 3, "IER") && (i + 4 == word.Length || At(i + 4) == ' ')) Add("J"); // always soft if French ending
                else Add("J", "K");
                return i + 2;
            }
            Add("K");
            return At(i + 1) == 'G' ? i + 2 : i + 1;
        }

        /// <summary>
        /// The JOSE branch returns i + 1, so the letters after J are still encoded normally.
        /// </summary>
        private int EncodeJ(int i)
        {
            if (Is(i, 4, "JOSE") || Is(0, 4, "SAN "))                                       // Spanish: Jose, San Jacinto
            {
                if ((i == 0 && (i + 4 == word.Length || At(i + 4) == ' ')) || Is(0, 4, "SAN ")) Add("H");
                else Add("J", "H");
                return i + 1;
            }
            if (i == 0) Add("J", "A");                                                      // Yankelovich / Jankelowicz
            else if (IsVowel(At(i - 1)) && !slavoGermanic && (At(i + 1) == 'A' || At(i + 1) == 'O')) Add("J", "H"); // Spanish "bajador"
            else if (i == word.Length - 1) Add("J", "");
            else if (!Is(i + 1, 1, "L", "T", "K", "S", "N", "M", "B", "Z") && !Is(i - 1, 1, "S", "K", "L")) Add("J");
            return At(i + 1) == 'J' ? i + 2 : i + 1;
        }

        private int EncodeS(int i)
        {
            // Nothing is added and only the S is consumed; the L is encoded next.
            if (Is(i - 1, 3, "ISL", "YSL")) return i + 1;                                    // island, isle, carlisle
            if (i == 0 && Is(i, 5, "SUGAR")) { Add("X", "S"); return i + 1; }
            if (Is(i, 2, "SH"))
            {
                Add(Is(i + 1, 4, "HEIM", "HOEK", "HOLM", "HOLZ") ? "S" : "X");              // Germanic
                return i + 2;
            }
            if (Is(i, 3, "SIO", "SIA") || Is(i, 4, "SIAN"))                                 // Italian and Armenian
            {
                Add("S", slavoGermanic ? null : "X");
                return i + 3;
            }
            // Initial S before M, N, L or W, or any S before Z, gives S and X; the Z is consumed
            // with it.
            if ((i == 0 && Is(i + 1, 1, "M", "N", "L", "W")) || Is(i + 1, 1, "Z"))            // smith/schmidt, snider/schneider, Slavic -sz-
            {
                Add("S", "X");
                return Is(i + 1, 1, "Z") ? i + 2 : i + 1;
            }
            // For "SCHMIDT", SCH at 0 is not Dutch and M at 3 is a consonant other than W, so the
            // primary gets X and the alternate S; keys end as "XMT" and "SMT".
            if (Is(i, 2, "SC"))
            {
                if (At(i + 2) == 'H')                                                       // Schlesinger's rule
                {
                    if (Is(i + 3, 2, "OO", "ER", "EN", "UY", "ED", "EM"))                    // Dutch: school, schooner, schermerhorn
                        Add(Is(i + 3, 2, "ER", "EN") ? "X" : "SK", "SK");
                    else
                        Add("X", i == 0 && !IsVowel(At(3)) && At(3) != 'W' ? "S" : null);    // schmidt, schneider
                }
                else if (Is(i + 2, 1, "I", "E", "Y")) Add("S");
                else Add("SK");
                return i + 3;
            }
            // French "resnais", "artois": S only in the alternate key
            Add(i == word.Length - 1 && Is(i - 2, 2, "AI", "OI") ? "" : "S", "S");
            return Is(i + 1, 1, "S", "Z") ? i + 2 : i + 1;
        }

        private int EncodeT(int i)
        {
            // Three letters are consumed: after "TION" the N is encoded on its own.
            if (Is(i, 4, "TION") || Is(i, 3, "TIA", "TCH")) { Add("X"); return i + 3; }
            if (Is(i, 2, "TH") || Is(i, 3, "TTH"))
            {
                // The digit 0 is the primary code for TH; "THOM", "THAM" and Germanic words get T.
                // For "TTH" the index lands on H, which the H rule drops after a consonant.
                Add(Is(i + 2, 2, "OM", "AM") || Germanic ? "T" : "0", "T");                 // thomas, thames, Germanic
                return i + 2;
            }
            Add("T");
            return Is(i + 1, 1, "T", "D") ? i + 2 : i + 1;
        }

        private int EncodeW(int i)
        {
            if (Is(i, 2, "WR")) { Add("R"); return i + 2; }
            if (i == 0 && (IsVowel(At(i + 1)) || Is(i, 2, "WH")))
            {
                // Only W is consumed, so a following vowel or H is handled by its own rule and
                // adds nothing.
                Add("A", IsVowel(At(i + 1)) ? "F" : null);                                  // Wasserman/Vasserman, Uomo/Womo
                return i + 1;
            }
            if ((i == word.Length - 1 && IsVowel(At(i - 1))) || Is(i - 1, 5, "EWSKI", "EWSKY", "OWSKI", "OWSKY") || Is(0, 3, "SCH"))
            {
                // For "ARNOW" the final W after O gives primary "ARN" and alternate "ARNF".
                Add("", "F");                                                               // Arnow/Arnoff
                return i + 1;
            }
            if (Is(i, 4, "WICZ", "WITZ")) { Add("TS", "FX"); return i + 4; }                // Polish filipowicz
            return i + 1;
        }
    }
}
