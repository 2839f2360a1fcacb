/*
 * Holds one text per language in a list whose position is the LanguageType's integer value, so
 * lookups index by the enum directly. SetText grows the list with empty entries, MergeText copies
 * only non-empty texts, and Initialise adds one entry per enum value. The static MaxCount
 * overrides Count for every instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelnemex.Interfaces;
using Pelnemex.Constants;

namespace Pelnemex.Setup
{
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(LanguageText))]
    public class LanguageTextCollection : List<ILanguageText>, ILanguageTextCollection, ICloneable
    {
        /// <summary>
        /// When positive, Count reports this instead of the real entry count.
        /// </summary>
        public static int MaxCount;

        #region ILanguageTextCollection Members

        public bool HasLanguage(LanguageType language)
        {
            int e = (int)language;
            // Value 2 needs a Count of at least 3.
            return Count > e;
        }
	

        public string GetText(LanguageType language)
        {
            int e = (int) language;
            return this[e].Text.Trim();
        }
	
        #endregion

        #region ICloneable Members
        public new object Clone()
        {

            LanguageTextCollection _text = new LanguageTextCollection();
            // Elements must be LanguageText, since the loop casts each to it.
            foreach (LanguageText text in this)
                _text.Add((ILanguageText) text.Clone());

            return _text;
        }
        #endregion

		public new int Count
		{
			get
			{
				if (MaxCount > 0)
					return MaxCount;
				else
				return base.Count;
			}
		}

		public void SetText(LanguageType type, string text)
		{
			int index = (int) type;
			// From an empty list, index 2 adds empty entries for values 0, 1 and 2, then sets the
			// text at 2.
			for (int i = Count; i <= index; i++)
				base.Add(new LanguageText((LanguageType) i, string.Empty));

			this[index].Text = text;
        }

        public void SetText(ILanguageTextCollection textList)
        {
            foreach (ILanguageText version in textList)
            {
                SetText(version.Language,version.Text);
            }
        }

		public void MergeText(ILanguageTextCollection textList)
		{
			foreach (ILanguageText version in textList)
			{
				if (! string.IsNullOrEmpty(version.Text))
					SetText(version.Language, version.Text);
			}
		}

        public void Initialise()
        {
            if (Count == 0)
            {
                foreach (LanguageType type in Enum.GetValues(typeof(LanguageType)))
                    base.Add(new LanguageText(type, string.Empty));
            }
        }



        public bool HasValues()
        {
            for (int i = 0; i < Count; i++)
            {
                // Whitespace-only texts count as empty.
                if (!string.IsNullOrWhiteSpace(this[i].Text))
                    return true;
            }
            return false;
        }
    }
}
