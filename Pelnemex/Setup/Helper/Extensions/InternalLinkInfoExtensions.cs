using System.Xml.Linq;

using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.ImportJob;

namespace Pelnemex.Setup.Helper.Extensions
{
    /// <summary>
    /// Writes an internal link definition to Xml, including only the term tags that matter for its
    /// link type.
    /// </summary>
    public static class InternalLinkInfoExtensions
    {
        public static XElement ToXml(this InternalLinkInfo internalLinkInfo)
        {
            XElement rootNode = PelnemexDocumentationXml.CreateElement("internal-link", string.Empty);

            // Writes the numeric value with a name attribute. The sort and scope elements below
            // follow the same pattern.
            XElement listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "type", ((int)internalLinkInfo.LinkType).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", internalLinkInfo.LinkType.ToString());

            // term-tag is always written, even when empty, unlike the type-specific tags below.
            PelnemexDocumentationXml.CreateSubNode(rootNode, "term-tag", internalLinkInfo.TermTag);

                // Only the tags for this link type are written, and empty ones are left out. Link
                // types not listed here add no extra tags.
                switch (internalLinkInfo.LinkType)
                {
                    case Pelnemex.Constants.InternalLinkType.HierarchicalLink:
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "broader-term-tag", internalLinkInfo.BroaderTermTag, addEmpty: false);
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "narrower-term-tag", internalLinkInfo.NarrowerTermTag, addEmpty: false);
                        break;

                    case Pelnemex.Constants.InternalLinkType.AssociationLink:
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "related-term-tag", internalLinkInfo.RelatedTermTag, addEmpty: false);
                        break;

                    case Pelnemex.Constants.InternalLinkType.EquivalenceLink:
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "equivalent-term-tag", internalLinkInfo.EquivalentTermTag, addEmpty: false);
                        break;

                    case Pelnemex.Constants.InternalLinkType.EquivalenceActiveLink:
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "use-term-tag", internalLinkInfo.UseTermTag, addEmpty: false);
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "used-for-term-tag", internalLinkInfo.UsedForTag, addEmpty: false);
                        break;

                    case Pelnemex.Constants.InternalLinkType.SemanticLink:
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "semantic-factor-term-tag", internalLinkInfo.SemanticFactorTag, addEmpty: false);
                    PelnemexDocumentationXml.CreateSubNode(rootNode, "semantic-factor-for-term-tag", internalLinkInfo.SemanticFactorForTag, addEmpty: false);
                        break;
                }

            listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "sort", ((int)internalLinkInfo.SortOrder).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", internalLinkInfo.SortOrder.ToString());

            listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "scope", ((int)internalLinkInfo.Scope).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", internalLinkInfo.Scope.ToString());

            // format-string is always written, even when empty.
            PelnemexDocumentationXml.CreateSubNode(rootNode, "format-string", internalLinkInfo.FormatString);

            return rootNode;
        }
    }
}
