/*
 * Maps between CultureInfo values and LanguageType values through one static list of fifteen
 * neutral cultures, where each culture's position in the list is taken as its LanguageType number.
 * Both constructors fill that list first and then set either the culture or the language. Each
 * setter also updates the other field through the mapping, so the two stay paired. A null or
 * unlisted culture maps to English, and a language number past the end of the list maps back to a
 * new "en" culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pelnemex.Constants;

namespace Pelnemex.Setup
{
    /// <summary>
    /// Language class, based on the native Culture info
    /// </summary>
    public class PelnemexLanguage
    {
        #region Constructor

        /// <summary>
        /// Creates a PelnemexLanguage Object
        /// </summary>
        /// <param name="cultureInfo">(pre-set) Culture info of Current thread</param>
        public PelnemexLanguage(CultureInfo cultureInfo)
        {
            // The list must be filled before Culture is set, because Culture2PelnemexObject loops
            // over availableCulturesTable and would fail on a null list.
            InitAvailableCultures();
            this.Culture = cultureInfo;
        }
        /// <summary>
        /// Creates a PelnemexLanguage object
        /// </summary>
        /// <param name="languageType">Language</param>
        public PelnemexLanguage(LanguageType languageType)
        {
            InitAvailableCultures();
            this.Language = languageType;
        }
        #endregion

        #region public static IEnumerable<CultureInfo> AvailableCultures
        /// <summary>
        /// Gets a list with languages supportable by the Pelnemex.
        /// </summary>
        public static IEnumerable<CultureInfo> AvailableCultures
        {
            get
            {
                // Filling the list here lets callers read AvailableCultures before any instance
                // has been constructed.
                InitAvailableCultures();
                return availableCulturesTable;
            }
        }
        /// <summary>
        /// Order is meaningful: index n is cast straight to LanguageType, so inserting or
        /// reordering entries changes which LanguageType every culture maps to.
        /// </summary>
        private static List<CultureInfo> availableCulturesTable;

        #endregion

        #region CultureInfo Culture

        /// <summary>
        /// Gets the culture for the current thread and sets the language table.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return this.cultureInfo;
            }
            set
            {
                this.cultureInfo = value;
                // cultureInfo keeps the value exactly as given, for example "nl-BE", while
                // languageType comes from its two-letter name; "nl" sits at index 1, so
                // languageType becomes (LanguageType)1.
                this.languageType = this.Culture2PelnemexObject(value);
            }
        }

        private CultureInfo cultureInfo;
        #endregion

        #region LanguageType Language

        /// <summary>
        /// gets or sets the Language for the current Pelnemex session.
        /// </summary>
        public LanguageType Language
        {
            get { return this.languageType; }
            set
            {
                this.languageType = value;
                // The culture stored is the shared list entry, a neutral culture such as "fr", not
                // a region-specific one.
                this.cultureInfo = this.PelnemexObject2Culture(value);
            }
        }

        private LanguageType languageType;

        #endregion

        #region private static void InitAvailableCultures()
        private static void InitAvailableCultures()
        {

            if (availableCulturesTable == null)
            {
                availableCulturesTable = new List<CultureInfo>();
            }
            // The list is filled only when it is empty, so repeated calls add no duplicates.
            if (availableCulturesTable.Count == 0)
            {
                availableCulturesTable.Add(new CultureInfo("en"));
                availableCulturesTable.Add(new CultureInfo("nl"));
                availableCulturesTable.Add(new CultureInfo("fr"));
                availableCulturesTable.Add(new CultureInfo("de"));
                availableCulturesTable.Add(new CultureInfo("ar"));
                availableCulturesTable.Add(new CultureInfo("it"));
                availableCulturesTable.Add(new CultureInfo("el"));
                availableCulturesTable.Add(new CultureInfo("pt"));
                availableCulturesTable.Add(new CultureInfo("ru"));
                availableCulturesTable.Add(new CultureInfo("sv"));
                availableCulturesTable.Add(new CultureInfo("he"));
                availableCulturesTable.Add(new CultureInfo("da"));
                availableCulturesTable.Add(new CultureInfo("no"));
                availableCulturesTable.Add(new CultureInfo("fi"));
                availableCulturesTable.Add(new CultureInfo("zh"));
            }
        }
        #endregion

        #region Language Mapping
        #region private PelnemexObject Culture2PelnemexObject(CultureInfo cultureInfo)
        private LanguageType Culture2PelnemexObject(CultureInfo cultureInfo)
        {
            // English is returned both for null and for any culture whose two-letter name has no
            // entry, for example "ja".
            LanguageType result = LanguageType.English; //default language
            if (cultureInfo == null)
            {
                return result;
            }
            // Linear search on TwoLetterISOLanguageName; the first matching entry wins and its
            // index becomes the result.
            for (int n = 0; n < availableCulturesTable.Count; n++)
            {
                CultureInfo candidate = availableCulturesTable[n];
                if (candidate != null)
                {
                    if (candidate.TwoLetterISOLanguageName == cultureInfo.TwoLetterISOLanguageName)
                    {
                        return (LanguageType)n;
                    }
                }
            }
            return result;
        }
        #endregion
        #region private CultureInfo PelnemexObject2Culture(PelnemexObject lang)
        private CultureInfo PelnemexObject2Culture(LanguageType lang)
        {

            // For example, lang 2 returns the "fr" entry, while a value of 15 or more gives null
            // here and falls through to a new "en" culture.
            CultureInfo result = ((Int32)lang < availableCulturesTable.Count) ? availableCulturesTable[(Int32)lang] : null;

            if (result != null)
            {
                return result;
            }
            return new CultureInfo("en"); // default language
        }
        #endregion
        #endregion
    }

}
