/*
 * Holds one numbered text with, for each LanguageType, an empty LanguageText and a list of comment
 * strings, and re-raises any language text's change as its own TextChanged event.
 */
using System;
using System.Collections.Generic;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    public class PelnemexText
    {
        public  PelnemexText(int textNumber)
        {
            TextNumber  = textNumber;
            Texts       = new LanguageTextCollection();
            Comments    = new List<List<string>>();

            foreach (LanguageType language in Enum.GetValues(typeof(LanguageType)))
            {
                LanguageText languageText = new LanguageText(language, String.Empty);
                
                // The original sender is passed on, so handlers can tell which LanguageText
                // changed.
                languageText.TextChanged += (s, e) => TextChanged?.Invoke(s, e);
                
                Texts.Add(languageText);
                Comments.Add(new List<string>());
            }
        }

        public int                          TextNumber          { get; private set; }
        public LanguageTextCollection       Texts               { get; private set; }
        public List<List<string>>           Comments            { get; private set; }
        /// <summary>
        /// Marks the event's backing field NonSerialized, so subscribers are never
        /// binary-serialized.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler           TextChanged;
    }
}
