using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Pelnemex.Exceptions;

namespace Pelnemex.Translations
{
    /// <summary>
    /// Base class for Translator.
    /// </summary>
    public class TranslatorBase
    {
        #region Fields

        private string currentLanguage;
        private Collection<string> supportedLanguages;
        private Dictionary<string, string> translationsDictionary;

        #endregion

        #region Constants

        #region Constants to use on XML parsing

        // XML element name for the root element.
        protected const string RootElementName = "pelnemexTexts";

        // XML attribute name for the product attribute on the root element.
        protected const string RootProductAttribute = "product";

        // XML element name for the object element.
        protected const string ObjectElementName = "object";

        // XML element name for the text element.
        protected const string TextElementName = "text";

        // XML attribute name for the property attribute.
        protected const string PropertyAttributeName = "property";

        // XML attribute name for the name attribute.
        protected const string NameAttributeName = "name";

        // XML attribute name for the translation attribute.
        protected const string TranslationAttributeName = "translation";

        // XML attribute name for the language attribute.
        protected const string LanguageAttributeName = "language";

        // XML element name for the translation element.
        protected const string TranslationElementName = "translation";

        // XML element name for the translationList element.
        protected const string TranslationsListElementName = "translationsList";

        // The translation provided on the translation files are made on this language.
        protected const string NeutralLanguage = "en-US";

        // XML element name for the languageList element.
        protected const string LanguageListElementName = "languageList";

        // XML element name for the language element.
        protected const string LanguageElementName = "language";

        // XML element name for the missingTranslations element.
        protected const string MissingTranslationsRootElementName = "missingTranslations";

        #endregion

        #region Constants on Translator

        /// <summary>
        /// The one-argument indexer looks up this property name, so text elements need
        /// property="String" to be found that way.
        /// </summary>
        public const string DefaultPropertyName = "String";

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the product name to be used when parsing the XML files.
        /// </summary>
        /// <value>
        /// the product name.
        /// </value>
        protected string ProductName { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Event fired when the current language is changed.
        /// </summary>
        public event EventHandler CurrentLanguageChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current language.
        /// </summary>
        /// <value>
        /// The current language.
        /// </value>
        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                // Skipping equal values means the event fires only on a real change.
                if (value == currentLanguage) return;

                currentLanguage = value;

                if (CurrentLanguageChanged != null)
                {
                    // Raised after the field is updated, so handlers that read CurrentLanguage see
                    // the new value.
                    CurrentLanguageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets the supported languages.
        /// </summary>
        /// <value>
        /// The supported languages.
        /// </value>
        public Collection<string> SupportedLanguages
        {
            get
            {
                if (supportedLanguages == null)
                {
                    supportedLanguages = new Collection<string>();
                }

                return supportedLanguages;
            }
        }

        /// <summary>
        /// Gets the translation dictionary.
        /// </summary>
        /// <value>
        /// The translation dictionary.
        /// </value>
        protected Dictionary<string, string> TranslationsDictionary
        {
            get
            {
                if (translationsDictionary == null)
                {
                    translationsDictionary = new Dictionary<string, string>();
                }

                return translationsDictionary;
            }
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Gets the translation of the object for the default property in the current language.
        /// </summary>
        /// <param name="name">Name of the object.</param>
        /// <returns>The text for the object.</returns>
        public virtual string this[string name]
        {
            get { return this[name, DefaultPropertyName]; }
        }

        /// <summary>
        /// Gets the translation of the object property in the current language.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The text for the object, or the object name when none is found.</returns>
        public virtual string this[string objectName, string propertyName]
        {
            get
            {
                string text = GetText(objectName, propertyName);

                if (text != null)
                {
                    return text;
                }

                // A missing entry yields the object name rather than null.
                return objectName;
            }
        }

        /// <summary>
        /// Gets the translation of the object property in the given language.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="language">The language.</param>
        /// <returns>The text for the object, or the object name when none is found.</returns>
        public virtual string this[string objectName, string propertyName, string language]
        {
            get
            {
                // Looks up the given language directly and ignores CurrentLanguage.
                string text = GetFromDictionary(objectName, propertyName, language);

                if (text != null)
                {
                    return text;
                }

                return objectName;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="TranslatorBase" /> class from being created.
        /// </summary>
        protected TranslatorBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatorBase"/> class loading a xml translation file.
        /// </summary>
        /// <param name="xmlFileName">Name of the XML file.</param>
        public TranslatorBase(string xmlFileName)
            : this(XDocument.Load(xmlFileName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatorBase"/> class loading a xml translation file using the
        /// xml reader sent
        /// </summary>
        /// <param name="reader">The reader file.</param>
        public TranslatorBase(XmlReader reader)
            : this(XDocument.Load(reader))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatorBase"/> class with the given xml document.
        /// </summary>
        /// <param name="xmlDocument">The xml document.</param>
        public TranslatorBase(XDocument xmlDocument)
            : this(xmlDocument, GetProductName(xmlDocument))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatorBase"/> class with the given xml document.
        /// </summary>
        /// <param name="xmlDocument">The xml document.</param>
        /// <param name="productName">Name of the product.</param>
        public TranslatorBase(XDocument xmlDocument, string productName)
        {
            ProductName = productName;

            // Any repeated object/property/language combination in the document makes construction
            // throw TranslationsException.
            LoadTranslations(xmlDocument);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the translations.
        /// </summary>
        /// <param name="translations">The translations.</param>
        protected void LoadTranslations(XNode translations)
        {
            // First pass: objects with neither a property nor a translation attribute hold their
            // own text children, and each child gives its own property and language.
            const string getTranslationsXPath = "/{0}/{1}[not(@{2}) and not(@{3})]";
            string translationsFilterString =
                string.Format(CultureInfo.CurrentCulture, getTranslationsXPath, RootElementName, ObjectElementName,
                              PropertyAttributeName, TranslationAttributeName);

            XPathNavigator navigator = translations.CreateNavigator();
            // Paths are absolute from a pelnemexTexts root, so a document with any other root
            // element loads nothing and raises no error.
            XPathNodeIterator objectIterator = navigator.Select(translationsFilterString);

            while (objectIterator.MoveNext())
            {
                if (objectIterator.Current == null)
                {
                    continue;
                }

                // A missing name attribute yields an empty string, not null, and becomes part of
                // the key as such.
                string objectName = objectIterator.Current.GetAttribute(NameAttributeName, string.Empty);

                XPathNodeIterator textIterator = objectIterator.Current.SelectChildren(TextElementName, string.Empty);

                while (textIterator.MoveNext())
                {
                    if (textIterator.Current == null)
                    {
                        continue;
                    }

                    // A text without a property attribute is stored under an empty property and is
                    // not found through the one-argument indexer.
                    string propertyName = textIterator.Current.GetAttribute(PropertyAttributeName, string.Empty);
                    // A text without a language attribute is stored with an empty language, which
                    // is what lookups hit while CurrentLanguage is null.
                    string language = textIterator.Current.GetAttribute(LanguageAttributeName, string.Empty);
                    string translation = textIterator.Current.Value;
                    InsertOnDictionary(objectName, propertyName, language, translation);
                }
            }

            // Second pass: objects with both attributes take their texts from the translationsList
            // entry named by the translation attribute, and the object's own property applies to
            // every text. Objects with only one of the two attributes match neither pass and are
            // ignored.
            const string translationsListXPath = "/{0}/{1}[@{2} and @{3}]";
            string translationsList =
                string.Format(CultureInfo.CurrentCulture, translationsListXPath, RootElementName, ObjectElementName,
                              PropertyAttributeName, TranslationAttributeName);

            XPathNodeIterator objectWithTranslationsIterator = navigator.Select(translationsList);

            while (objectWithTranslationsIterator.MoveNext())
            {
                if (objectWithTranslationsIterator.Current == null)
                {
                    continue;
                }

                string elementName = objectWithTranslationsIterator.Current.GetAttribute(NameAttributeName, string.Empty);
                string translationId = objectWithTranslationsIterator.Current.GetAttribute(TranslationAttributeName, string.Empty);
                string propertyName = objectWithTranslationsIterator.Current.GetAttribute(PropertyAttributeName, string.Empty);

                // translationId is placed inside single quotes, so it must not contain an
                // apostrophe or the expression is invalid. An id with no matching entry adds
                // nothing.
                string translationFilterString = string.Format(CultureInfo.CurrentCulture, "/{0}/{1}/{2}[@{3}='{4}']/{5}",
                                                               RootElementName, TranslationsListElementName,
                                                               TranslationElementName, NameAttributeName, translationId,
                                                               TextElementName);

                XPathNodeIterator translationIterator = navigator.Select(translationFilterString);

                while (translationIterator.MoveNext())
                {
                    if (translationIterator.Current == null)
                    {
                        continue;
                    }

                    string language = translationIterator.Current.GetAttribute(LanguageAttributeName, string.Empty);

                    string translation = translationIterator.Current.Value;

                    InsertOnDictionary(elementName, propertyName, language, translation);
                }
            }
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The product attribute of the root element, or null when there is no root element.</returns>
        protected static string GetProductName(XNode xmlDocument)
        {
            string productName = null;

            XPathNavigator navigator = xmlDocument.CreateNavigator();

            // This is the first child node of the document, and product is read from it. The
            // result is an empty string when the attribute is absent, and null only when the
            // document has no child node.
            const string rootElementXPath = "/node()[1]";
            XPathNavigator rootElementNavigator = navigator.SelectSingleNode(rootElementXPath);

            if (rootElementNavigator != null)
            {
                productName = rootElementNavigator.GetAttribute(RootProductAttribute, string.Empty);
            }

            return productName;
        }

        /// <summary>
        /// Inserts the on dictionary.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="language">The language.</param>
        /// <param name="translation">The translation.</param>
        /// <exception cref="TranslationsException"></exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Use .Net Exception wrap on the Pelnemex Exception.")]
        protected void InsertOnDictionary(string objectName, string propertyName, string language,
                                          string translation)
        {
            // The key is a plain concatenation with no separator: "OkButton" + "String" + "en-US"
            // gives "OkButtonStringen-US". GetFromDictionary must build keys the same way.
            string key = objectName + propertyName + language;

            try
            {
                // Add rejects a key that is already present, so loading a second document with
                // overlapping entries throws, and entries added before the failure remain.
                TranslationsDictionary.Add(key, translation);
            }
            catch (ArgumentException exception)
            {
                string errorMessage = string.Format(CultureInfo.CurrentCulture,
                                                    "Could not add translation for [object name='{0}', property name='{1}', language='{2}'].",
                                                    objectName, propertyName, language);

                throw new TranslationsException(errorMessage, exception);
            }
        }

        /// <summary>
        /// Gets a translation from the dictionary.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="language">The language.</param>
        /// <returns>The text for the object.</returns>
        protected virtual string GetFromDictionary(string objectName, string propertyName, string language)
        {
            string key = objectName + propertyName + language;

            // Missing entries return the object name itself rather than null.
            if (!TranslationsDictionary.ContainsKey(key))
            {
                return objectName;
            }

            return TranslationsDictionary[key];
        }

        /// <summary>
        /// Gets the text of the object property in the current language.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The text for the object.</returns>
        protected virtual string GetText(string objectName, string propertyName)
        {
            // Reads the field directly. While no language has been set, the key ends in an empty
            // language and only matches texts loaded without a language attribute.
            return GetFromDictionary(objectName, propertyName, currentLanguage);
        }

        #endregion
    }
}
