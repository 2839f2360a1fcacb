using System.Collections.Generic;
using System.Globalization;
using Pelnemex.Constants;

namespace Telrarex.Normalization
{
    internal delegate Match CanHandleDelegate(CultureInfo culture);
    internal delegate List<string> GetWordListDelegate(string text, int maxWordSize);
    internal delegate string NormalizeDelegate(CultureInfo lang, string text, Method method);
    /// <summary>
    /// One normalizer: CanHandle rates a culture, and the other two members do the work.
    /// </summary>
    internal struct NormalizeDelegates
    {
        internal CanHandleDelegate CanHandle;
        internal NormalizeDelegate Normalize;
        internal GetWordListDelegate GetWordList;
    }

    /// <summary>
    /// Contains the methods that normalize any type of text.
    /// </summary>
    public class Normalize
    {
        private static object thisLock = new object();
        internal static List<NormalizeDelegates> delegates = new List<NormalizeDelegates>();
        internal static Dictionary<CultureInfo, NormalizeDelegates> delegateCache = new Dictionary<CultureInfo, NormalizeDelegates>();
        /// <summary>
        /// Registration order settles ties, because among equal matches the earliest entry wins.
        /// That is why the generic fallback must stay last.
        /// </summary>
        static Normalize()
        {
            delegates.Add(new NormalizeDelegates { CanHandle = NormalizerScandinavia.CanHandle, Normalize = NormalizerScandinavia.Normalize, GetWordList = FreeText.GetWordList });
            delegates.Add(new NormalizeDelegates { CanHandle = NormalizerArabic.CanHandle, Normalize = NormalizerArabic.Normalise, GetWordList = FreeText.GetWordList });
            // Chinese uses the generic normalizer but its own word splitting.
            delegates.Add(new NormalizeDelegates { CanHandle = delegate(CultureInfo lang) { return (lang.TwoLetterISOLanguageName == "zh" ? Match.Partial : Match.None); }, Normalize = NormalizerGeneric.Normalize, GetWordList = FreeTextChinese.GetWordList });
            // Generic always answers Partial, so every culture ends up with some normalizer.
            delegates.Add(new NormalizeDelegates { CanHandle = NormalizerGeneric.CanHandle, Normalize = NormalizerGeneric.Normalize, GetWordList = FreeText.GetWordList });
        }
        internal static NormalizeDelegates GetNormalizerDelegates(CultureInfo lang)
        {
            // The lock covers lookup, selection and insert, so each culture is resolved once and
            // Add never meets a duplicate key.
            lock (thisLock)
            {
                NormalizeDelegates def;
                if (delegateCache.TryGetValue(lang, out def)) return def;
                Match match = Match.None;
                foreach (NormalizeDelegates n in delegates)
                {
                    Match newMatch = n.CanHandle(lang);
                    if (newMatch == Match.None) continue;
                    // Strict greater-than keeps the first of several equal matches; the comparison
                    // treats a larger Match as a better fit.
                    if (newMatch > match) 
                    {
                        match = newMatch;
                        def = n;
                    }
                    // Exact cannot be beaten, so the scan stops.
                    if (newMatch == Match.Exact) break;
                }
                delegateCache.Add(lang, def);
                return def;
            }
        }
        /// <summary>
        /// Retrieves a word list from a given piece of plain text using a given CultureInfo.
        /// </summary>
        /// <param name="lang">Language to use when retrieving the list of words.</param>
        /// <param name="text">Text to retrieve list of words from.</param>
        /// <param name="maxWordSize">Maximum length of word to retrieve.</param>
        /// <returns>A list of words.</returns>
        public static List<string> GetWordList(CultureInfo lang, string text, int maxWordSize) { return GetNormalizerDelegates(lang).GetWordList(text, maxWordSize); }

        /// <summary>
        /// Normalises a given piece of plain text using a given CultureInfo and a Method.
        /// </summary>
        /// <param name="lang">Language to use when normalising the text.</param>
        /// <param name="text">Text to normalise</param>
        /// <param name="method">Method to use when normalising the text.</param>
        /// <seealso cref="Method"/>
        /// <returns>Normalized text.</returns>
        public static string Term(CultureInfo lang, string text, Method method) { return GetNormalizerDelegates(lang).Normalize(lang, text, method);}
    }
}
