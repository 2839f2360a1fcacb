/*
 * Writes an application's parameter set as an application-parameters element for documentation
 * output. Settings are grouped into display-parameters, search-parameters and print-parameters
 * sections, each with one child per setting formatted by ToString. The default access rights and
 * the default ADAPL text and help files follow at the root. Enum settings carry their numeric
 * value as text and the member name in a name attribute.
 */
using System.Xml.Linq;

using Pelnemex.Setup.Application;

namespace Pelnemex.Setup.Helper.Extensions
{
	public static class ParameterInfoExtensions
	{
		public static XElement ToXml(this ParameterInfo parameterInfo)
		{
            XElement rootNode = PelnemexDocumentationXml.CreateElement("application-parameters", string.Empty);

            // Only this node and the closing root-level nodes pass addEmpty false; every setting
            // inside the three sections is written without it.
            PelnemexDocumentationXml.CreateSubNode(rootNode, "identification", parameterInfo.ApplicationId, addEmpty: false);

            XElement subRootNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "display-parameters", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "list-screen-optional", parameterInfo.ListScreenOptional.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "use-big-buttons", parameterInfo.UseBigButtons.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "combine-search-display", parameterInfo.CombineSearchDisplay.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "sort-database-list", parameterInfo.SortDatabaseList.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "always-show-detail-display-page-one", parameterInfo.AlwaysShowDetailDisplayPageOne.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "use-expert-help", parameterInfo.UseExpertHelp.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "enable-help-key", parameterInfo.EnableHelpKey.ToString());
            // startup-language, help-text-character-set and application-character-set are the
            // display settings stored as enums: numeric value as text, member name in the name
            // attribute.
            XElement listNode = PelnemexDocumentationXml.CreateSubNode(subRootNode, "startup-language", ((int)parameterInfo.StartUpLanguage).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", parameterInfo.StartUpLanguage.ToString());
            // The XML element names are the output format and differ from some property names,
            // such as enable-return-and-help for EnableHelpAndReturn and allow-empty-keys for
            // AllowEmptyKeySearch.
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "enable-return-and-help", parameterInfo.EnableHelpAndReturn.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "enable-menu-bar", parameterInfo.EnableMenuBar.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "enable-quit", parameterInfo.EnableQuit.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "start-with-any-key", parameterInfo.StartWithAnyKey.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "time-out", parameterInfo.TimeOut.ToString());
            listNode = PelnemexDocumentationXml.CreateSubNode(subRootNode, "help-text-character-set", ((int)parameterInfo.HelpTextCharacterSet).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", parameterInfo.HelpTextCharacterSet.ToString());
            listNode = PelnemexDocumentationXml.CreateSubNode(subRootNode, "application-character-set", ((int)parameterInfo.ApplicationCharacterSet).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", parameterInfo.ApplicationCharacterSet.ToString());

            // Search settings hold the limits on keys and records, the milestone and which kinds
            // of search are allowed, each written with ToString like every other value in this
            // method.
            subRootNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "search-parameters", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "allow-empty-keys", parameterInfo.AllowEmptyKeySearch.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "use-default-freetext-truncation", parameterInfo.DefaultFreeTextTruncation.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "maximum-number-of-keys", parameterInfo.MaxKeys.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "maximum-number-of-records", parameterInfo.MaxRecords.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "milestone", parameterInfo.MileStone.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "allow-all-keys-search", parameterInfo.AllowAllKeysSearch.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "allow-boolean-combination", parameterInfo.AllowBooleanCombination.ToString());

            // Print settings cover the three output targets, the record limit for printing and
            // whether the user may pick a printer.
            subRootNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "print-parameters", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "allow-print-to-screen", parameterInfo.AllowPrintToScreen.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "allow-print-to-printer", parameterInfo.AllowPrintToPrinter.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "allow-print-to-file", parameterInfo.AllowPrintToFile.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "maximum-number-of-records-to-print", parameterInfo.MaxPrintRecords.ToString());
            PelnemexDocumentationXml.CreateSubNode(subRootNode, "user-may-select-printer", parameterInfo.AllowUserPrinterSelection.ToString());

			// The number is passed with addEmpty false and the result checked for null, so the
			// name attribute is set only when CreateSubNode returns an element.
			listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "default-access-rights", ((int)parameterInfo.DefaultAccessRights).ToString(), addEmpty: false);

            if (listNode != null)
            {
                PelnemexDocumentationXml.SetAttribute(listNode, "name", parameterInfo.DefaultAccessRights.ToString());
            }

            // These two root-level nodes close the element, after the three sections and the
            // access rights.
            PelnemexDocumentationXml.CreateSubNode(rootNode, "default-adapl-text-file", parameterInfo.AdaplTextFile, addEmpty: false);
            PelnemexDocumentationXml.CreateSubNode(rootNode, "default-help-file", parameterInfo.ApplicationHelpFile, addEmpty: false);

            return rootNode;
		}
	}
}
