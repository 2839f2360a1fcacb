/*
 * Turns an access entry into an access XML element holding its role name and rights, returning
 * null unless both children were written, because blank values are skipped instead of producing
 * empty nodes.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class AccessInfoExtensions
    {
        public static XElement ToXml(this AccessInfo accessInfo)
        {
            XElement element = PelnemexDocumentationXml.CreateElement("access", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(element, "name", accessInfo.Role, false);
            PelnemexDocumentationXml.CreateSubNode(element, "rights", accessInfo.Rights.ToString(), false);

            return element.Elements().Count() > 1 ? element : null;
        }
    }
}
