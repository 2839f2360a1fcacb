/*
 * Checks culture-dependent term normalization and word splitting. Normalize.Term picks its
 * normalizer from the culture passed and applies the given Method, while GetWordList splits text
 * into index words up to a length limit. No database is involved, so the class sits outside the
 * SqlServer collection.
 */
using System.Globalization;
using Pelnemex.Constants;
using Telrarex.Normalization;
using Xunit;

namespace Pelnemex.Tests
{
    public class NormalizationTests
    {
        [Fact]
        public void TermIsNormalizedByTheNormalizerOfItsCulture()
        {
            // generic: accents folded, white space collapsed, concatenators stripped when asked
            Assert.Equal("creme brulee", Normalize.Term(new CultureInfo("fr-FR"), "Crème  Brûlée", Method.Term));
            // Stripped lowercases "A-B" and drops the hyphen, giving "ab".
            Assert.Equal("ab", Normalize.Term(new CultureInfo("en-US"), "A-B", Method.Stripped));
            // INDEX_ALPHA lowercases but keeps the accent that Term folds away.
            Assert.Equal("crème", Normalize.Term(new CultureInfo("fr-FR"), "Crème", Method.INDEX_ALPHA));

            // Scandinavian: Swedish keeps å, ä and ö, Norwegian folds ö, Swedish spells ø as oe
            Assert.Equal("åäö", Normalize.Term(new CultureInfo("sv-SE"), "ÅÄÖ", Method.Term));
            Assert.Equal("o", Normalize.Term(new CultureInfo("nb-NO"), "Ö", Method.Term));
            Assert.Equal("oe", Normalize.Term(new CultureInfo("sv-SE"), "Ø", Method.Term));

            // Arabic: alef forms folded, the article stripped, an exception kept
            Assert.Equal("\u0627\u062d\u0645\u062f", Normalize.Term(new CultureInfo("ar-SA"), "\u0623\u062d\u0645\u062f", Method.Term));
            Assert.Equal("\u0643\u062a\u0627\u0628", Normalize.Term(new CultureInfo("ar-SA"), "\u0627\u0644\u0643\u062a\u0627\u0628", Method.Term));
            Assert.Equal("\u0643\u062a\u0627\u0628", Normalize.Term(new CultureInfo("ar-SA"), "\u0648\u0627\u0644\u0643\u062a\u0627\u0628", Method.Term));
            Assert.Equal("\u0627\u0644\u0644\u0647", Normalize.Term(new CultureInfo("ar-SA"), "\u0627\u0644\u0644\u0647", Method.Term));
        }

        [Fact]
        public void WordListSplitsCompoundsAndChineseText()
        {
            // A hyphenated compound gives its single parts first, then every run of consecutive
            // parts from two parts up to the whole. The comma and parentheses are dropped.
            var words = Normalize.GetWordList(new CultureInfo("en-US"), "state-of-the-art design, (new)", 32);
            Assert.Equal(new[] { "state", "of", "the", "art", "state-of", "of-the", "the-art", "state-of-the", "of-the-art", "state-of-the-art", "design", "new" }, words.ToArray());

            // With a limit of 8, a ten-letter word is cut to its first eight letters rather than
            // dropped.
            Assert.Equal(new[] { "abcdefgh" }, Normalize.GetWordList(new CultureInfo("en-US"), "abcdefghij", 8).ToArray());

            var chinese = Normalize.GetWordList(new CultureInfo("zh-CN"), "\u4e2d\u6587\u5b57", 32);
            // The three characters give five entries, among them the first character alone and the
            // last two as a pair.
            Assert.Equal(5, chinese.Count);
            Assert.Contains("\u4e2d", chinese);
            Assert.Contains("\u6587\u5b57", chinese);
        }
    }
}
