using System;
using System.Collections.Generic;
using Pelnemex.Constants;

namespace Telrarex.Normalization
{
    /// <summary>
    /// Contains methods that deal with free words: word lists, search token lists and parsing.
    /// </summary>
    public class FreeText  
    {
        /// <summary>
        /// Unlike Separators, this set has no '?', so GetSearchTokenList keeps '?' inside search
        /// tokens while GetWordList splits on it.
        /// </summary>
        public static readonly char[] Separators = new char[] { ' ', '[', ']', ';', ',', '!', '@', '(', ')', '|', '{', '}', '<', '>', '?', '\r', '\n', '\t' };
        public static readonly char[] SearchSeparators = new char[] { ' ', '[', ']', ';', ',', '!', '@', '(', ')', '|', '{', '}', '<', '>', '\r', '\n', '\t' };
        public static readonly string[] SeparatorsAndConcatenators = new string[] { " ", "[", "]", ";", ",", "!", "@", "(", ")", "|", "{", "}", "<", ">", "?", "\r", "\n", "\t", "`", "-", "=", "\\", @".", "/", "~", "#", "$", "%", "^", "&", "_", "+", ":", "\"", "'", "*" };
        internal static readonly char[] concatenators = new char[] { '"', '`', '-', '=', '\\', '.', '/', '~', '#', '$', '%', '^', '&', '_', '+', ':', '\'', '*' };
        internal static readonly List<char> sortedConcatenators = new List<char>(concatenators);
        static FreeText()
        {
            // BinarySearch in IsConcatenator needs the list sorted; the field initializer has
            // already filled it by the time this runs.
            sortedConcatenators.Sort();
        }

        /// <summary>
        /// Determines if the given character is a concatenator.
        /// </summary>
        /// <param name="ch">The character in question.</param>
        /// <param name="ignoreCharacters">String of characters that should not be regarded concatenators.</param>
        /// <returns>True if character is considered a concatenator, False if not.</returns>
        internal static bool IsConcatenator(char ch, string ignoreCharacters = null)
        {
            bool isConcatenator = sortedConcatenators.BinarySearch(ch) >= 0;
            // A null or empty ignoreCharacters means no character is exempt.
            bool ignoreChar = ignoreCharacters != null && ignoreCharacters.Length > 0 ? ignoreCharacters.IndexOf(ch) >= 0 : false;
            return isConcatenator && !ignoreChar;
        }

        /// <summary>
        /// Splits the text into tokens and appends them to the list of words with a max word size applied.
        /// </summary>
        /// <param name="data">The text to split</param>
        /// <param name="maxWordSize">Maximum word size</param>
        /// <returns>The list of tokens</returns>
        public static List<string> GetWordList(string data, int maxWordSize)
        {
            List<string> wordList = new List<string>();
            // data must not be null. Empty pieces from adjacent separators give no tokens.
            foreach (string s in data.Split(Separators))
            {
                int length = s.Length;
                string token;
                int concatlevel = 0;
                bool found;
                // Each pass raises concatlevel by one and stops after the first level that yields
                // nothing. For "a-b-c" the levels give a, b, c, then a-b, b-c, then a-b-c.
                do
                {
                    found = false;
                    int startpoint = 0;
                    concatlevel++;
                    // FindToken moves startpoint past the first concatenator it meets, so
                    // consecutive tokens at one level overlap by one segment.
                    while (startpoint < length && (token = FindToken(s.Substring(startpoint), concatlevel, ref startpoint)) != null)
                    {
                        found = true;
                        if (token.Length > 0 && token != "::HFTWKEY::" && !ConcatenatorsOnly(token))
                        {
                            string t = TrimConcatenators(token);
                            // Truncation can leave a trailing concatenator ("abc-d" with max 4
                            // gives "abc-"). AddToWordList trims again, giving "abc". A
                            // maxWordSize of 0 leaves an empty token, which is not added, and a
                            // negative one makes Substring throw.
                            if (t.Length > maxWordSize) t = t.Substring(0, maxWordSize);
                            AddToWordList(wordList, t);
                        }
                    }
                } while (found);
            }
            return wordList;
        }

        /// <summary>
        /// Adds a token to the word list, provided that it is not already present
        /// in the word list.
        /// </summary>
        /// <param name="list">List of words to append to</param>
        /// <param name="token">Token to add or not...</param>
        internal static void AddToWordList(List<string> list, string token)
        {
            string t = TrimConcatenators(token);
            // Duplicates and empty tokens are dropped, and the first occurrence keeps its
            // position. Contains is a linear scan, so the cost grows with the square of the word
            // count.
            if (t.Length > 0 && !list.Contains(t))
            {
                list.Add(t);
            }
        }

        /// <summary>
        /// Trims concatenators from a token.
        /// </summary>
        /// <param name="token">Token to be trimmed.</param>
        /// <returns>New token with concatenators trimmed.</returns>
        public static string TrimConcatenators(string token, string ignoreCharacters = null)
        {
            //trim concatenators off the end of the string
            int i = token.Length - 1;
            while (i >= 0 && IsConcatenator(token[i], ignoreCharacters)) i--;
            token = i < 0 ? string.Empty : token.Substring(0, i + 1);

            //trim concatenators from beginning of the string
            i = 0;
            while (i < token.Length && IsConcatenator(token[i], ignoreCharacters)) i++;
            // When nothing was trimmed, the same string is returned without a new allocation.
            token = i == token.Length ? string.Empty : i == 0 ? token : token.Substring(i);

            return token;
        }

        /// <summary>
        /// Retrieves a list of search terms from the input parameter
        /// </summary>
        /// <param name="data">Input data to be split to search terms.</param>
        /// <returns>Search terms in an array of strings</returns>
        public static string[] GetSearchTokenList(string data)
        {
            // Empty entries are removed, and concatenators are left in place.
            return data.Split(SearchSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Concatenated word parser
        /// </summary>
        /// <param name="s">String to find a word within.</param>
        /// <param name="concatlevel">How many concatenators we want to see in the word.</param>
        /// <param name="startpoint">Where we are from in the string - updated before returning to the caller. Used for consecutive token retrieval.</param>
        /// <returns>A token, or null if one wasn't found.</returns>
        /// <example>
        /// "this-is-a-concatenated"(-) -> 1 concatenator, 4 tokens this,is,a,concatenated
        /// </example>
        internal static string FindToken(string s, int concatlevel, ref int startpoint)
        {
            int endpoint = 0;
            int concatfound = 0;
            bool done = false; //for setting the startpoint one space after the concatenator
            while (concatfound < concatlevel)
            {
                // The end of the string counts as a concatenator, so the last segment can close a
                // token.
                if (endpoint == s.Length /* string finished */ || IsConcatenator(s[endpoint])/* no more concatenators after*/)
                {
                    if (!done)
                    {
                        done = true;
                        // Only the first concatenator moves startpoint, to the character after it,
                        // ready for the next call.
                        startpoint += endpoint + 1;
                    }
                    concatfound++;
                }
                // endpoint is pushed one past the end so that the Substring below still returns
                // the whole remainder.
                if (endpoint == s.Length) { endpoint++; break; }
                endpoint++;
            }
            // The string ran out before concatlevel boundaries were found. For "c" at level 2 this
            // returns null, which ends the caller's loop.
            if (concatfound != concatlevel)
            {
                return null;
            }
            // endpoint is one past the last boundary, so the closing concatenator is left out.
            return s.Substring(0, endpoint - 1);
        }

        /// <summary>
        /// Determines if the given token is made up of concatenators.
        /// </summary>
        /// <param name="token">Token to check.</param>
        /// <returns>True if it is made up of concatenators, False otherwise.</returns>
        internal static bool ConcatenatorsOnly(string token)
        {
            foreach (char ch in token)
            {
                if (!IsConcatenator(ch)) return false;
            }
            return true;
        }
    }
}
