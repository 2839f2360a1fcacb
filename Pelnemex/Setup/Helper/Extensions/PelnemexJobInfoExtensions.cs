/*
 * Describes an output or export job as XML: its procedure name, the procedure's per-language
 * titles read from the compiled .bin file in the application folder, access entries, template path
 * and type, XML type, and the job's own titles and descriptions. Titles and descriptions carry
 * their position as the language attribute. A missing procedure file or an IOException while
 * reading it simply leaves the procedure titles out.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Application;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class PelnemexJobInfoExtensions
    {
        public static XElement ToXml(this PelnemexJobInfo pelnemexJobInfo, string applicationPath, IIOAdapter ioAdapter)
        {
            // Only ObjectType.OutputFormat gives output-job; every other object type is labelled
            // export-job.
            XElement jobInfo = PelnemexDocumentationXml.CreateElement(pelnemexJobInfo.TypeOfObject == ObjectType.OutputFormat ? "output-job" : "export-job", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(jobInfo, "procedure", pelnemexJobInfo.Adapl, false);

            XElement titleList = PelnemexDocumentationXml.CreateElement("procedure-titles", string.Empty);
            // The path is joined with a backslash, so applicationPath app and procedure print give
            // app\print.bin; a blank procedure name gives app\.bin.
            string adaplBinFilePath = string.Format(@"{0}\{1}.bin", applicationPath, pelnemexJobInfo.Adapl);
            // Existence is checked with File directly, while the file itself is read through the
            // I/O adapter.
            if (File.Exists(adaplBinFilePath))
            {
                // Only IOException is caught; other exceptions propagate, and titles added before
                // a failure remain in the list.
                try
                {
                    AdaplInfo adaplInfo = new AdaplInfo(ioAdapter, adaplBinFilePath);
                    if (adaplInfo != null)
                    {
                        int titleNumber = 0;
                        // One title per LanguageType member in enumeration order, written even
                        // when blank; the language attribute is the loop position, not the
                        // member's value.
                        foreach (LanguageType enumLanguageType in Enum.GetValues(typeof(LanguageType)))
                        {
                            string title = adaplInfo.GetDescription(enumLanguageType);
                            PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(titleList, "title", title), "language", titleNumber.ToString());
                            titleNumber++;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
            if (titleList.Elements().Count() > 1)
                jobInfo.Add(titleList);

            if (pelnemexJobInfo.AccessList.Count > 0)
            {
                XElement accessListNode = PelnemexDocumentationXml.CreateSubNode(jobInfo, "accesslist", string.Empty);
                foreach (IAccessInfo accessInfo in pelnemexJobInfo.AccessList)
                {
                    XElement accessNode = ((AccessInfo)accessInfo).ToXml();
                    if (accessNode != null)
                        accessListNode.Add(accessNode);
                }
            }

            titleList = PelnemexDocumentationXml.CreateSubNode(jobInfo, "template", string.Empty);
            PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(jobInfo, "type", ((int)pelnemexJobInfo.TemplateType).ToString()), "name", pelnemexJobInfo.TemplateType.ToString());
            PelnemexDocumentationXml.CreateSubNode(titleList, "path", pelnemexJobInfo.Template, false);

            // Enum.GetName returns null for a value without a named member, and the element is
            // then written empty.
            titleList = PelnemexDocumentationXml.CreateSubNode(jobInfo, "xmltype", Enum.GetName(typeof(PelnemexXmlType), pelnemexJobInfo.XmlType));

            titleList = PelnemexDocumentationXml.CreateSubNode(jobInfo, "job-titles", string.Empty);
            int textNumber = 0;
            foreach (LanguageText languageText in pelnemexJobInfo.TextList)
            {
                PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(titleList, "title", languageText.Text), "language", textNumber.ToString());
                textNumber++;
            }

            titleList = PelnemexDocumentationXml.CreateSubNode(jobInfo, "job-descriptions", string.Empty);
            textNumber = 0;
            foreach (LanguageText languageText in pelnemexJobInfo.Comments)
            {
                PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(titleList, "description", languageText.Text), "language", textNumber.ToString());
                textNumber++;
            }

            return jobInfo;
        }
    }
}
