/*
 * Small helpers for building documentation XML with LINQ to XML: creating elements, appending
 * children that may be skipped when blank, setting attributes on possibly null nodes, and adding
 * file or creation timestamps. The null returns of the create methods let callers pass results
 * straight into SetAttribute.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Pelnemex.Setup.Helper
{
    /// <summary>
    /// Create XML
    /// </summary>
    public class PelnemexDocumentationXml
    {
        /// <summary>
        /// Add the file creation and modification to the parent node.
        /// </summary>
        public static void AddFileMetadataNodes(XElement parentNode, string physicalPath)
        {
            // FileInfo does not require the file to exist; for a missing file the times are a
            // placeholder value instead of an exception. Dates and times use the current culture's
            // formats.
            FileInfo fileInfo = new FileInfo(physicalPath);
            CreateSubNode(parentNode, "creation-date", fileInfo.CreationTime.ToShortDateString());
            CreateSubNode(parentNode, "creation-time", fileInfo.CreationTime.ToLongTimeString());
            CreateSubNode(parentNode, "modified-date", fileInfo.LastWriteTime.ToShortDateString());
            CreateSubNode(parentNode, "modified-time", fileInfo.LastWriteTime.ToLongTimeString());
        }

        public static XElement CreateElement(string nodeName, string nodeText)
        {
            // An empty or null name yields null rather than an exception, so nothing is appended.
            return string.IsNullOrEmpty(nodeName) ? null : new XElement(nodeName, nodeText);
        }

        public static XElement CreateSubNode(XElement xmlNode, string nodeName, string nodeText)
        {
            XElement elementNode = CreateElement(nodeName, nodeText);
            if (elementNode != null)
                xmlNode.Add(elementNode);
            return elementNode;
        }

        public static XElement CreateSubNode(XElement xmlNode, string nodeName, string nodeText, bool addEmpty)
        {
            // Whitespace-only text counts as blank; with addEmpty true blank text falls through
            // and is written as is.
            if (nodeText == null || nodeText.Trim() == String.Empty)
                if (!addEmpty)
                    return null;
            return CreateSubNode(xmlNode, nodeName, nodeText);
        }

        public static void SetAttribute(XElement xmlNode, string attributeName, string attributeValue)
        {
            if (xmlNode != null && !string.IsNullOrEmpty(attributeName))
                xmlNode.SetAttributeValue(attributeName, attributeValue);
        }

        public static XElement GetCreationNode(string userName)
        {
            XElement creationNode = null;

            DateTime currentTime = DateTime.Now;
            creationNode = new XElement("creation",
                new XElement("date", currentTime.ToShortDateString()),
                new XElement("time", currentTime.ToLongTimeString()),
                new XElement("user", userName)
            );

            return creationNode;
        }
    }
}
