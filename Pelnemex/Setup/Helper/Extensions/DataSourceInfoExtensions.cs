/*
 * Builds a documentation XML element for a data source. It writes the menu texts, the database
 * type, the location fields and the help key, then adds one optional section for each non-empty
 * list: access rights, methods, output formats, default screens, export formats and friendly
 * databases. Each list entry is turned into XML by its own ToXml extension, and entries that
 * return null are skipped. The applicationPath and ioAdapter arguments are only passed on to the
 * output and export entries. Sections appear in the order of the calls below.
 */
#region using directives

using System.Xml.Linq;
using System.Linq;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.ExportJob;
using Pelnemex.Setup.Application;
using MethodInfo = Pelnemex.Setup.Application.MethodInfo;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the DataSourceInfo object with Xml serialization methods
	/// </summary>
	public static class DataSourceInfoExtensions
	{
		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="dataSourceInfo">The object to serialize</param>
		/// <param name="applicationPath">The path to the data source</param>
		/// <param name="ioAdapter">Used to find meta data for the source file</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this DataSourceInfo dataSourceInfo, string applicationPath, IIOAdapter ioAdapter)
		{
			// An unknown database type yields no element at all, so callers must handle a null
			// result.
			if (dataSourceInfo.DatabaseType != DatabaseType.Unknown)
			{
				XElement node = PelnemexDocumentationXml.CreateElement("data-source", string.Empty);

				// the menu layout texts
				XElement textListNode = PelnemexDocumentationXml.CreateSubNode(node, "menu-texts", string.Empty);
				// The language attribute is the text's position in TextList, not a value read from
				// the text. Three texts get "0", "1" and "2". The menu-texts element is written
				// even when the list is empty.
				int language = 0;
				foreach (ILanguageText languageText in dataSourceInfo.TextList)
				{
					XElement subNode = PelnemexDocumentationXml.CreateSubNode(textListNode, "text", languageText.Text);
					PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
					language++;
				}

				// the source
				XElement typeNode = PelnemexDocumentationXml.CreateSubNode(node, "type", ((int)dataSourceInfo.DatabaseType).ToString());
				// The type element holds the enum's numeric value and the name attribute holds its
				// enum name, so both forms are kept.
				PelnemexDocumentationXml.SetAttribute(typeNode, "name", dataSourceInfo.DatabaseType.ToString());
				PelnemexDocumentationXml.CreateSubNode(node, "path", dataSourceInfo.Directory, false);
				PelnemexDocumentationXml.CreateSubNode(node, "database", dataSourceInfo.DatabaseName, false);
				PelnemexDocumentationXml.CreateSubNode(node, "dataset", dataSourceInfo.DatasetName, false);

				PelnemexDocumentationXml.CreateSubNode(node, "helpkey", dataSourceInfo.HelpKey, false);

				// the access list
				if (dataSourceInfo.AccessList.Count > 0)
				{
					// textListNode is reused as the container for each list section in turn; it no
					// longer points at menu-texts after this point.
					textListNode = PelnemexDocumentationXml.CreateSubNode(node, "accesslist", string.Empty);
					foreach (IAccessInfo accessInfo in dataSourceInfo.AccessList)
					{
						// Every entry must be an AccessInfo, or this cast throws
						// InvalidCastException.
						XElement accessInfoNode = ((AccessInfo)accessInfo).ToXml();
						if (accessInfoNode != null)
							textListNode.Add(accessInfoNode);
					}
				}

				// method list
				if (dataSourceInfo.MethodList.Count > 0)
				{
					textListNode = PelnemexDocumentationXml.CreateSubNode(node, "methods-list", string.Empty);
					foreach (MethodInfo methodInfo in dataSourceInfo.MethodList)
					{
						XElement methodInfoNode = methodInfo.ToXml();
						if (methodInfoNode != null)
							textListNode.Add(methodInfoNode);
					}
				}

				// the output format list
				if (dataSourceInfo.OutputJobList.Count > 0)
				{
					textListNode = PelnemexDocumentationXml.CreateSubNode(node, "output-format-list", string.Empty);
					foreach (OutputInfo outputInfo in dataSourceInfo.OutputJobList)
					{
						// applicationPath and ioAdapter go through unchanged; this method does not
						// use them itself.
						XElement outputJobInfoNode = outputInfo.ToXml(applicationPath, ioAdapter);
						if (outputJobInfoNode != null)
							textListNode.Add(outputJobInfoNode);
					}
				}

				// the default screens list.
				XElement defaultScreensListNode = PelnemexDocumentationXml.CreateElement("default-screens-list", string.Empty);

				// The screens container is created detached so that it can be left out when all
				// three screen lists are empty.
				if (dataSourceInfo.SearchScreenList.Count > 0)
				{
					XElement screenListNode = PelnemexDocumentationXml.CreateSubNode(defaultScreensListNode, "search-screens", string.Empty);
					foreach (string screenName in dataSourceInfo.SearchScreenList)
					{
						PelnemexDocumentationXml.CreateSubNode(screenListNode, "search-screen", screenName);
					}
				}

				if (dataSourceInfo.ListScreenList.Count > 0)
				{
					XElement screenListNode = PelnemexDocumentationXml.CreateSubNode(defaultScreensListNode, "list-screens", string.Empty);
					foreach (string screenName in dataSourceInfo.ListScreenList)
					{
						PelnemexDocumentationXml.CreateSubNode(screenListNode, "list-screen", screenName);
					}
				}

				if (dataSourceInfo.DetailScreenList.Count > 0)
				{
					XElement screenListNode = PelnemexDocumentationXml.CreateSubNode(defaultScreensListNode, "detail-screens", string.Empty);
					foreach (string screenName in dataSourceInfo.DetailScreenList)
					{
						PelnemexDocumentationXml.CreateSubNode(screenListNode, "detail-screen", screenName);
					}
				}

				// The screens element is attached only if at least one screen list added a child.
				// Because it is appended here, it comes after output-format-list and before
				// export-format-list.
				if (defaultScreensListNode.Elements().Count() > 0)
				{
					node.Add(defaultScreensListNode);
				}

				// the export format list
				if (dataSourceInfo.ExportJobList.Count > 0)
				{
					textListNode = PelnemexDocumentationXml.CreateSubNode(node, "export-format-list", string.Empty);
					foreach (ExportInfo exportInfo in dataSourceInfo.ExportJobList)
					{
						XElement exportJobInfoNode = exportInfo.ToXml(applicationPath, ioAdapter);
						if (exportJobInfoNode != null)
							textListNode.Add(exportJobInfoNode);
					}
				}

				// the friendly database list
				if (dataSourceInfo.FriendlyDatabaseList.Count > 0)
				{
					textListNode = PelnemexDocumentationXml.CreateSubNode(node, "friendly-database-list", string.Empty);
					foreach (FriendlyDatabaseInfo friendlyDbInfo in dataSourceInfo.FriendlyDatabaseList)
					{
						XElement friendlyDbInfoNode = friendlyDbInfo.ToXml();
						if (friendlyDbInfoNode != null)
							textListNode.Add(friendlyDbInfoNode);
					}
				}

				// The returned element is never null on this path, even if every optional list was
				// empty.
				return node;
			}

			return null;
		}


	}
}
