#region using directives

using System.Xml.Linq;
using System.Linq;

using Pelnemex.Constants;
using Pelnemex.Setup.Application;
using Pelnemex.Interfaces;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the FriendlyDatabaseInfo object with Xml serialization methods
	/// </summary>
	public static class FriendlyDatabaseInfoExtensions
	{
		private const string FriendlyDatabaseElementName = "friendly-database";

		/// <summary>
		/// The name of the node inside the root containing the friendly database path
		/// </summary>
		public const string PathElementName = "path";

		/// <summary>
		/// The name of the node inside the root containing the friendly database menu texts
		/// </summary>
		public const string MenuTextsElementName = "menu-texts";

		/// <summary>
		/// The name of the node inside the root containing the search screen
		/// </summary>
		public const string SearchScreenElementName = "search-screen";

		/// <summary>
		/// The name of the node inside the root containing the way the records should be showed in a list
		/// </summary>
		public const string ListScreenElementName = "list-screen";

		/// <summary>
		/// The name of the node inside the root containing the details screen
		/// </summary>
		public const string ZoomScreenElementName = "zoom-screen";

		/// <summary>
		/// The name of the node inside the root containing the info whether or not the original record should be deleted
		/// </summary>
		public const string RemoveOriginalRecordElementName = "remove-original-record";

		/// <summary>
		/// The name of the node inside the root containing the Adapl executed after polling occurred
		/// </summary>
		public const string AfterDerivalElementName = "after-derival-procedure";

		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="friendlyDbInfo">The object to serialize</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this FriendlyDatabaseInfo friendlyDbInfo)
		{
			// the root node
			XElement node = PelnemexDocumentationXml.CreateElement(FriendlyDatabaseElementName, string.Empty);

            PelnemexDocumentationXml.CreateSubNode(node, PathElementName, friendlyDbInfo.DatabasePath, false);

			XElement textListNode = PelnemexDocumentationXml.CreateSubNode(node, MenuTextsElementName, string.Empty);
			int language = 0;
			foreach (LanguageText languageText in friendlyDbInfo.TextList)
			{
				XElement subNode = PelnemexDocumentationXml.CreateSubNode(textListNode, "text", languageText.Text);
				PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
				language++;
			}

			PelnemexDocumentationXml.CreateSubNode(node, SearchScreenElementName, friendlyDbInfo.SearchScreen, false);
			PelnemexDocumentationXml.CreateSubNode(node, ListScreenElementName, friendlyDbInfo.ListScreen, false);
			PelnemexDocumentationXml.CreateSubNode(node, ZoomScreenElementName, friendlyDbInfo.ZoomScreen, false);
            PelnemexDocumentationXml.CreateSubNode(node, RemoveOriginalRecordElementName, friendlyDbInfo.DeleteOriginal.ToString());
            PelnemexDocumentationXml.CreateSubNode(node, AfterDerivalElementName, friendlyDbInfo.AfterDerivalAdapl, false);

			// the access list
			if (friendlyDbInfo.AccessList.Count > 0)
			{
				textListNode = PelnemexDocumentationXml.CreateSubNode(node, "accesslist", string.Empty);
				foreach (IAccessInfo accessInfo in friendlyDbInfo.AccessList)
				{
					XElement accessInfoNode = ((AccessInfo)accessInfo).ToXml();
					if (accessInfoNode != null)
						textListNode.Add(accessInfoNode);
				}
			}

			return node;
		}

		/// <summary>
		/// Deserializes the object from a Xml node
		/// </summary>
		/// <param name="friendlyDatabaseInfo">The object to extend</param>
		/// <param name="xmlNode">The Xml data to extract the data from</param>
		/// <returns>The extended FriendlyDatabaseInfo object</returns>
		public static FriendlyDatabaseInfo FromXml(this FriendlyDatabaseInfo friendlyDatabaseInfo, XElement xmlNode)
		{
			// database path
			XElement pathNode = xmlNode.Element(PathElementName);
			if (pathNode != null)
			{
				friendlyDatabaseInfo.DatabasePath = pathNode.Value;
			}

			// friendly database menu texts
			XElement menuTextsNode = xmlNode.Element(MenuTextsElementName);
			if (menuTextsNode != null)
			{
				LanguageTextCollection textList = new LanguageTextCollection();
				friendlyDatabaseInfo.TextList = textList.FromXml(menuTextsNode);
			}

			// search screen
			XElement searchScreenNode = xmlNode.Element(SearchScreenElementName);
			if (searchScreenNode != null)
			{
				friendlyDatabaseInfo.SearchScreen = searchScreenNode.Value;
			}

			// list screen
			XElement listScreenNode = xmlNode.Element(ListScreenElementName);
			if (listScreenNode != null)
			{
				friendlyDatabaseInfo.ListScreen = listScreenNode.Value;
			}

			// zoom screen
			XElement zoomScreenNode = xmlNode.Element(ZoomScreenElementName);
			if (zoomScreenNode != null)
			{
				friendlyDatabaseInfo.ZoomScreen = zoomScreenNode.Value;
			}

			// remove original record
			XElement removeOriginalRecordNode = xmlNode.Element(RemoveOriginalRecordElementName);
			if (removeOriginalRecordNode != null)
			{
				friendlyDatabaseInfo.DeleteOriginal = System.Convert.ToBoolean(removeOriginalRecordNode.Value);
			}

			// After derival procedure
			XElement adaplNode = xmlNode.Element(AfterDerivalElementName);
			if (adaplNode != null)
			{
				friendlyDatabaseInfo.AfterDerivalAdapl = adaplNode.Value;
			}

			// the access list
			XElement accessListNode = xmlNode.Element("accesslist");
			if (accessListNode != null)
			{
				friendlyDatabaseInfo.AccessList = new AccessInfoList();
				foreach (XElement accessNode in accessListNode.Elements("access"))
				{
					friendlyDatabaseInfo.AccessList.Add(new AccessInfo(accessNode.Element("name").Value, (AccessType)System.Enum.Parse(typeof(AccessType), accessNode.Element("rights").Value)));
				}
			}

			return friendlyDatabaseInfo;
		}
	}
}
