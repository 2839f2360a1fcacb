/*
 * One piece of text tagged with a LanguageType, marked for both binary and data-contract
 * serialization. Setting Text to a different value raises TextChanged; the constructor sets the
 * field directly and raises nothing.
 */
using System;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(LanguageText))]
    public class LanguageText : ILanguageText
    {
        string text;
        public LanguageText()
        {
        }

        public LanguageText(LanguageType language, string text)
        {
            Language = language;
            this.text = text;
        }

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary-serialized output.
        /// Clone copies only Language and text, so a clone carries no handlers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler TextChanged;

        #region ILanguageText Members

        [DataMember]
        public LanguageType Language { get; set; }

        [DataMember]
        public string Text
        {
            get { return text; }
            set
            {
                if (value != text)
                {
                    text = value;
                    if (TextChanged != null)
                        TextChanged(this, new EventArgs());
                }
            }
        }

        public override string ToString()
        {
            return text;
        }

        #endregion

        #region ICloneable Members
        public object Clone()
        {
            return new LanguageText(Language, text);
        }
        #endregion
    }
}
