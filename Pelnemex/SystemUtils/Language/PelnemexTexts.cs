/*
 * Maps enum ids to per-language strings read from XML and returns them in the currently selected
 * language. Loading by resource name finds an embedded stream and passes it to the stream
 * overload, which fills the dictionary. The indexer looks up each text using the current Language
 * value. Setting Language to a different value raises LanguageChanged so listeners can read their
 * texts again.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using Pelnemex.Interfaces;
using System.Reflection;

namespace Pelnemex.SystemUtils.Language
{
    public class PelnemexTexts<EnumType> : Dictionary<EnumType, LanguageText>, IPelnemexTexts<EnumType>
    {
        private string language = "en-US";

        public string this[EnumType id]
        {
            get
            {
                string text;
                LanguageText langText;
                // If the id is missing, or its entry has no text for the current language, the
                // result falls back to the enum member's name. For example, with Language "de-DE"
                // and only an en-US text stored, the indexer returns id.ToString().
                if (base.TryGetValue(id, out langText))
                {
                    if (langText.TryGetValue(language, out text))
                    {
                        return text;
                    }
                }
                return id.ToString();
            }
        }

        public event EventHandler<EventArgs> LanguageChanged;

        public string Language
        {
            get
            {
                return language;
            }
            set
            {
                // Only a real change raises LanguageChanged; assigning the current value does
                // nothing.
                if (value != language)
                {
                    language = value;
                    if (this.LanguageChanged != null)
                    {
                        this.LanguageChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public void Load(string resourceName, string assemblyName)
        {
            // GetCallingAssembly resolves to the code that invoked this method, so the resource
            // must be embedded in that caller's assembly under the name assemblyName.resourceName.
            Assembly asm = Assembly.GetCallingAssembly();
            string uri = String.Format("{0}.{1}", assemblyName, resourceName);
            using (var resStream = asm.GetManifestResourceStream(uri))
            {
                if (resStream != null)
                {
                    Load(resStream);
                }
                else
                {
                    throw (new System.Exception(String.Format("Resource: {0} not found in assembly", resourceName)));
                }
            }
        }

        private const string LanguageTextElementName = "languageText";
        private const string IdAttributeName = "id";
        private const string TextElementName = "text";
        private const string LanguageAttributeName = "lang";

        public void Load(Stream stream)
        {
            using (StreamReader sr = new StreamReader(stream))
            {
                XDocument doc = XDocument.Load(sr);
                var lts = doc.Root.Elements(LanguageTextElementName);
                foreach (XElement lt in lts)
                {
                    var idAttribute = lt.Attribute(IdAttributeName);
                    if (idAttribute != null)
                    {
                        LanguageText langText = new LanguageText();
                        var texts = lt.Elements(TextElementName);
                        foreach (var text in texts)
                        {
                            var langAttr = text.Attribute(LanguageAttributeName);
                            if (langAttr != null)
                            {
                                langText.Add(langAttr.Value, text.Value);
                            }
                        }
                        // Enum.Parse throws on an id that is not an exact, case-sensitive member
                        // name, and Add throws if the id is already present. Text elements without
                        // lang are skipped above, and a repeated lang in one entry throws.
                        this.Add((EnumType)Enum.Parse(typeof(EnumType), idAttribute.Value, false), langText);
                    }
                }
            }
        }
    }

    public class LanguageText : Dictionary<string, string>
    {

    }
}
