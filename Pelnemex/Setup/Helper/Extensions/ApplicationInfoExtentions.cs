/*
 * Builds the application-info XML element for an application: its path and file times, its
 * numbered titles, its parameters, and lists of data sources, facs entries and users, each
 * produced by the item's own ToXml. Optional sections are added only when their source has
 * content, and items whose ToXml returns null are left out. Each data source entry receives the
 * directory part of the application's physical path along with the I/O adapter.
 */
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Application;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class ApplicationInfoExtentions
    {
        public static XElement ToXml(this ApplicationInfo applicationInfo, IIOAdapter ioAdapter)
        {
            XElement applicationInfoNode = PelnemexDocumentationXml.CreateElement("application-info", string.Empty);
            // The three-argument CreateSubNode always appends, so path is written even when blank.
            PelnemexDocumentationXml.CreateSubNode(applicationInfoNode, "path", applicationInfo.PhysicalPath);
            PelnemexDocumentationXml.AddFileMetadataNodes(applicationInfoNode, applicationInfo.PhysicalPath);

            XElement titleList = PelnemexDocumentationXml.CreateSubNode(applicationInfoNode, "title-list", string.Empty);
            // The language attribute is the title's position in TextList, starting at 0, not a
            // culture id; three titles get 0, 1 and 2.
            int titleNumber = 0;
            foreach (LanguageText titleText in applicationInfo.TextList)
            {
                PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(titleList, "title", titleText.Text), "language", titleNumber.ToString());
                titleNumber++;
            }

            // Parameters.ToXml may return null, in which case no parameter element is added.
            XElement parameterInfoNode = applicationInfo.Parameters.ToXml();
            if (parameterInfoNode != null)
                applicationInfoNode.Add(parameterInfoNode);

            // The list element is added whenever the source list is non-empty, even if every
            // item's ToXml returned null, which leaves an empty data-source-list.
            if (applicationInfo.DataSourceList.Count > 0)
            {
                parameterInfoNode = PelnemexDocumentationXml.CreateElement("data-source-list", string.Empty);
                foreach (var dataSourceInfo in applicationInfo.DataSourceList)
                {
                    XElement element = dataSourceInfo.ToXml(System.IO.Path.GetDirectoryName(applicationInfo.PhysicalPath), ioAdapter);
                    if (element != null)
                        parameterInfoNode.Add(element);
                }
                applicationInfoNode.Add(parameterInfoNode);
            }

            if (applicationInfo.FacsList.Count > 0)
            {
                parameterInfoNode = PelnemexDocumentationXml.CreateElement("facs-list", string.Empty);
                foreach (var facsInfo in applicationInfo.FacsList)
                {
                    XElement element = facsInfo.ToXml();
                    if (element != null)
                        parameterInfoNode.Add(element);
                }
                applicationInfoNode.Add(parameterInfoNode);
            }

            if (applicationInfo.UserList.Count > 0)
            {
                parameterInfoNode = PelnemexDocumentationXml.CreateElement("user-list", string.Empty);
                foreach (var userInfo in applicationInfo.UserList)
                {
                    XElement element = userInfo.ToXml();
                    if (element != null)
                        parameterInfoNode.Add(element);
                }
                applicationInfoNode.Add(parameterInfoNode);
            }
            return applicationInfoNode;
        }
    }
}
