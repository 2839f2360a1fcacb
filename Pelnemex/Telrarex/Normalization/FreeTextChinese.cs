using System.Collections.Generic;
using Pelnemex.Constants;
using Telrarex.Normalization.Properties;

namespace Telrarex.Normalization
{
    /// <summary>
    /// Contains the methods that deal with free text Chinese words.
    /// </summary>
    internal class FreeTextChinese  
    {
        /// <summary>
        /// Delegate for DoSizedVariation
        /// </summary>
        /// <param name="str">The string</param>
        internal delegate void wordDelegate(string str);

        /// <summary>
        /// Normalises the string into differing length tokens to be output to the word list
        /// </summary>
        /// <param name="str">The string</param>
        /// <param name="size">The size of the words within the string</param>
        /// <param name="fn">The function</param>
        internal static void DoSizedVariation(string str, int size, wordDelegate fn)
        {
            // A string shorter than size gives no calls. For "abc" with size 2 the calls are "ab"
            // and "bc".
            for (int i = 0; i < str.Length - (size - 1); i++)
            {
                fn(str.Substring(i, size));
            }
        }

        /// <summary>
        /// Splits the text into tokens and appends them to the list of words with a max word size applied.
        /// </summary>
        /// <param name="data">The text to split</param>
        /// <param name="maxWordSize">Maximum word size</param>
        /// <returns>The list of tokens</returns>
        internal static List<string> GetWordList(string data, int maxWordSize)
        {
            // The HashSet removes duplicates across all words, so the order of the returned list
            // is not tied to the input.
            HashSet<string> words = new HashSet<string>();
            // maxWordSize is applied here, before the one- and two-character windows are taken.
            List<string> split = FreeText.GetWordList(data, maxWordSize); // split it like normal
            
            foreach (string s in split)
            {
                DoSizedVariation(s, 1, delegate(string str) // do single character tokens for partial matching
                {
                    words.Add(FreeText.TrimConcatenators(str)); // add them to the token list
                });

                DoSizedVariation(s, 2, delegate(string str) // do double character tokens for TF-IDF
                {
                    words.Add(FreeText.TrimConcatenators(str));
                });
            }

            return new List<string>(words);
        }
    }
}
