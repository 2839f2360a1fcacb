/*
 * Normalises Arabic text with character tables and word lists loaded once from an XML resource by
 * the static constructor. Normalise splits on whitespace and maps each character through the alpha
 * or keyword table, with the replace table as fallback. It then removes leading articles unless
 * the word is an exception, rejoins the words, lowercases them and optionally strips separators
 * and concatenators. The article, conjunction and exception lists are shared read-only state
 * searched with BinarySearch, so they must stay sorted.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Pelnemex.Constants;
using Telrarex.Normalization.Properties;

namespace Telrarex.Normalization
{
    internal class NormalizerArabic  
    {
        /// <summary>
        /// A mapping node lacking a 'with' child throws NullReferenceException here; an
        /// 'ignore_last' child only needs to exist.
        /// </summary>
        internal class StringMapping
        {
            public StringMapping(XmlNode node) 
            {
                With = node.SelectSingleNode("with").InnerText;
                IgnoreLast = node.SelectSingleNode("ignore_last") != null;
            }
            public string With { get; private set; }
            public bool IgnoreLast { get; private set; }
        }

        private delegate void DictAddDelegate(Dictionary<char, StringMapping> dict, XmlNode node);
        /// <summary>
        /// List.BinarySearch passes the list element as x and the searched word as y, so only the
        /// first x.Length characters are compared and a word starting with an article matches it;
        /// for example, article "ab" matches "abcd".
        /// </summary>
        internal class FrontComparer : IComparer<string>
        {
            int IComparer<string>.Compare(string x, string y)
            {
                return string.Compare(x, 0, y, 0, x.Length);
            }
        }
        internal static readonly Dictionary<char, StringMapping> alphaList = new Dictionary<char, StringMapping>();
        internal static readonly Dictionary<char, StringMapping> keywordList = new Dictionary<char, StringMapping>();
        internal static readonly Dictionary<char, StringMapping> replaceList = new Dictionary<char, StringMapping>();
        internal static readonly List<string> articles = new List<string>();
        internal static readonly List<string> conjunctions = new List<string>();
        internal static readonly List<string> exceptions = new List<string>();
        /// <summary>
        /// Dictionary keys are the first character of each node's 'replace' text; two nodes in one
        /// list sharing that character make Add throw and the type initializer fail.
        /// </summary>
        static NormalizerArabic()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Resources.DataTable); 
            
            DictAddDelegate dictAdd = delegate(Dictionary<char, StringMapping> dict, XmlNode node)
            {
                dict.Add(node.SelectSingleNode("replace").InnerText[0], new StringMapping(node));
            };

            foreach (XmlNode node in doc.SelectNodes(@"//pelnemexXML//recordList//record//norm_alpha"))
            {
                dictAdd(alphaList, node);
            }

            foreach (XmlNode node in doc.SelectNodes(@"//pelnemexXML//recordList//record//norm_keyword"))
            {
                dictAdd(keywordList, node);
            }

            foreach (XmlNode node in doc.SelectNodes(@"//pelnemexXML//recordList//record//norm_replace"))
            {
                dictAdd(replaceList, node);
            }

            foreach (XmlNode node in doc.SelectNodes(@"//pelnemexXML//recordList//record//articles//string"))
            {
                articles.Add(node.InnerText);
            }

            foreach (XmlNode node in doc.SelectNodes(@"//pelnemexXML//recordList//record//conjunctions//string"))
            {
                conjunctions.Add(node.InnerText);
            }

            foreach (XmlNode node in doc.SelectNodes(@"//pelnemexXML//recordList//record//prefix_exceptions//string"))
            {
                exceptions.Add(node.InnerText);
            }

            articles.Sort();
            conjunctions.Sort();
            exceptions.Sort();
        }

        /// <summary>
        /// Returns Partial, not Exact, so the dispatcher keeps scanning; this handler still beats
        /// the generic one only because it is registered earlier and an equal later match does not
        /// replace it.
        /// </summary>
        internal static Match CanHandle(CultureInfo culture)
        {
            if (culture.TwoLetterISOLanguageName != "ar") return Match.None;
            return Match.Partial;
        }

        /// <summary>
        /// Normalises a string containing Arabic text (alphabetic or keyword).
        /// </summary>
        /// <param name="lang">Language identifier.</param>
        /// <param name="text">Text to normalise.</param>
        /// <param name="method">Normalisation method.</param>
        /// <returns>Normalised token as a string.</returns>
        internal static string Normalise(CultureInfo lang, string text, Method method)
        {
            Dictionary<char, StringMapping> m = (method & Method.INDEX_ALPHA) == Method.INDEX_ALPHA ? alphaList : keywordList;

            List<string> words = new List<string>();
            FrontComparer comparer = new FrontComparer();
            // Consecutive whitespace yields empty words, which are dropped below unless KEEP_FALSE
            // is set.
            foreach (string word in text.Split(new char[]{' ', '\t', '\n', '\r'}))
            {
                System.Text.StringBuilder normalisedWord = new System.Text.StringBuilder(word.Length);
                for (int i = 0; i < word.Length; i++)
                {
                    // With STRIP_QUESTIONMARK, '%' is kept unmapped and "[%]" is skipped whole: i
                    // jumps past its last two characters, so "a[%]b" gives "ab" when neither
                    // letter is mapped.
                    if ((method & Method.STRIP_QUESTIONMARK) == Method.STRIP_QUESTIONMARK)
                    {
                        if (word[i] == '%') 
                        {
                            normalisedWord.Append(word[i]);
                            continue;
                        }
                        
                        if (i + 3 <= word.Length && word.Substring(i, 3) == "[%]")
                        {
                            i += 2;
                            continue;
                        }
                    }

                    StringMapping value;
                    // An IgnoreLast mapping is not applied at index 0; the first character then
                    // falls back to replaceList or is kept as is.
                    if (m.TryGetValue(word[i], out value) && (!value.IgnoreLast || i != 0)) 
                    {
                        normalisedWord.Append(value.With);
                    }
                    else if (replaceList.TryGetValue(word[i], out value))
                    {
                        normalisedWord.Append(value.With);
                    }
                    else
                    {
                        normalisedWord.Append(word[i]);
                    }
                }

                //check for articles and remove
                int startsWith = articles.BinarySearch(normalisedWord.ToString(), comparer);
                int secondArticleIndex = -1;
                // The whole current word is checked against exceptions on each pass. A second
                // article is stripped only if both articles joined form a conjunction: with
                // articles "x" and "y" and conjunction "xy", "xyz" becomes "z"; without that
                // conjunction it stops at "yz".
                while (startsWith >= 0 && exceptions.BinarySearch(normalisedWord.ToString()) < 0)
                {
                    normalisedWord.Remove(0, articles[startsWith].Length); // remove the article matching the previous search

                    // we have just removed a match in our list of articles, it might be that they are
                    // in a "compound" be it inseparable or verbatim article, so we should
                    // check these cases. If there's not another article in our list, break out.
                    secondArticleIndex = articles.BinarySearch(normalisedWord.ToString(), comparer);
                    if (secondArticleIndex < 0 || conjunctions.BinarySearch(articles[startsWith] + articles[secondArticleIndex]) < 0)
                    {
                        break;
                    }

                    startsWith = secondArticleIndex;
                }

                //add the word to the index if not blank or if the "keep false" flag is set
                words.Add(normalisedWord.ToString().Trim());
            }

            // With KEEP_FALSE empty entries stay, so two adjacent spaces survive the join; without
            // it, words left empty by splitting or article removal are dropped.
            if ((method & Method.KEEP_FALSE) == 0)
            {
                words.RemoveAll(delegate(string s) { return s.Length == 0; });
            }

            //recreate the word string
            string word2 = string.Join(" ", words.ToArray());

            //change case
            word2 = word2.ToLower(lang);

            //strip concatenators
            if ((method & Method.Stripped) == Method.Stripped)
            {
                // The separator list includes a space, so stripping also joins the words together.
                foreach (string c in FreeText.SeparatorsAndConcatenators) word2 = word2.Replace(c, string.Empty);
            }

            return word2;
        }

    }
}
