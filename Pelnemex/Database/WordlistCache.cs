/*
 * Keeps a process-wide concurrent map from term and language to a word number. FindWord returns -1
 * for an unknown pair, and AddWord stores or overwrites the number for a pair.
 */
using System.Collections.Concurrent;

namespace Pelnemex.Database
{
    public static class WordlistCache
    {
        public static int FindWord(KeyInfo keyInfo)
        {
            int wordId;
            if (wordCache.TryGetValue(Key(keyInfo), out wordId))
            {
                return wordId;
            }
            return -1;
        }

        /// <summary>
        /// Overwrites any earlier number for the pair and returns the number given, so the caller
        /// can store and return in one step.
        /// </summary>
        public static int AddWord(KeyInfo keyInfo, int wordNumber)
        {
            wordCache[Key(keyInfo)] = wordNumber;            
            return wordNumber;
        }

        private static KeyWithLanguage Key(KeyInfo keyInfo)
        {
           return new KeyWithLanguage
               {
                   Key=(string)keyInfo.Term.Clone(),
                   Language=(string)keyInfo.Language.Clone()
               };
        }

        private static readonly ConcurrentDictionary<KeyWithLanguage, int> wordCache = new ConcurrentDictionary<KeyWithLanguage, int>();
    }
}
