/*
 * Fills a LanguageTextCollection from XML by turning each child element of the given node into a
 * LanguageText.
 */
using System.Xml.Linq;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class LanguageTextCollectionExtensions
    {
        #region Public Methods

        
        public static LanguageTextCollection FromXml(this LanguageTextCollection textList, XElement listXmlNode)
        {
            // Every child is read whatever its element name, and entries are appended to what the
            // collection already holds; the same collection is returned for chaining.
            foreach (var xmlNode in listXmlNode.Elements())
            {
                LanguageText languageText = new LanguageText();
                textList.Add(languageText.FromXml(xmlNode));
            }

            return textList;
        }

        #endregion
    }
}
