/*
 * Reads a single LanguageText from an XML element: a numeric language attribute and the element's
 * text.
 */
using System;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class LanguageTextExtensions
    {
        #region Constants

        private const string LanguageElementName = "language";

        #endregion

        #region Public Methods


        public static LanguageText FromXml(this LanguageText languageText, XElement xmlNode)
        {
            // The attribute must be present and hold an integer, otherwise this line throws; the
            // number is cast to LanguageType without a range check.
            LanguageType LanguageType = (LanguageType)Convert.ToInt32(xmlNode.Attribute(LanguageElementName).Value);
            languageText.Language = LanguageType;
            languageText.Text = xmlNode.Value;

            return languageText;
        }
        #endregion
    }
}
