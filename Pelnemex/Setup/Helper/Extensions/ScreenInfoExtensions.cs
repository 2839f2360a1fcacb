/*
 * Turns a whole screen into a "screen-info" XML element: path, per-language descriptions,
 * behaviour type, help key, an optional procedures block, three colour pairs, then the parameter,
 * field and access lists. Each list entry is converted by its own ToXml and skipped when that
 * returns null. CreateAppearanceNode is public because ScreenFieldInfoExtensions writes its field
 * colours through it.
 */
using System.Linq;
using System.Xml.Linq;

namespace Pelnemex.Setup.Helper.Extensions

{
	public static class ScreenInfoExtensions
	{
		#region Public Methods

		public static XElement ToXml(this Pelnemex.Setup.Screen.ScreenInfo screenInfo)
		{
			XElement xmlNode = PelnemexDocumentationXml.CreateElement("screen-info", string.Empty);

			PelnemexDocumentationXml.CreateSubNode(xmlNode, "path", screenInfo.PhysicalPath);

			var descriptionListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "description-list", string.Empty);
			XElement subNode;
			int index = 0;
			foreach (var screenText in screenInfo.TextList)
			{
				subNode = PelnemexDocumentationXml.CreateSubNode(descriptionListNode, "description", screenText.Text);
				// The language attribute is the description's position in TextList, counted from
				// 0.
				PelnemexDocumentationXml.SetAttribute(subNode, "language", index.ToString());
				index++;

			}

			// descriptionListNode is reused here as a scratch variable and no longer refers to the
			// description list.
			descriptionListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "type", ((int)screenInfo.ScreenBehaviour).ToString());
			PelnemexDocumentationXml.SetAttribute(descriptionListNode, "name", screenInfo.ScreenBehaviour.ToString());

			descriptionListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "helpkey", screenInfo.HelpKey, false);

			// procedures is built detached and added only when it ended up with at least one
			// child, so a screen without either procedure element gets no procedures element.
			descriptionListNode = PelnemexDocumentationXml.CreateElement("procedures", string.Empty);
			PelnemexDocumentationXml.CreateSubNode(descriptionListNode, "before-screen-procedure", screenInfo.BeforeScreenAdapl, false);
			PelnemexDocumentationXml.CreateSubNode(descriptionListNode, "after-screen-procedure", screenInfo.AfterScreenAdapl, false);
			if (descriptionListNode.Elements().Count() > 0)
			{
				xmlNode.Add(descriptionListNode);
			}

			var appearanceListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "appearance", string.Empty);
			CreateAppearanceNode(appearanceListNode, "text", screenInfo.TextForeground, screenInfo.TextBackground);
			CreateAppearanceNode(appearanceListNode, "data", screenInfo.DataForeground, screenInfo.DataBackground);
			CreateAppearanceNode(appearanceListNode, "highlight", screenInfo.HighlightForeground, screenInfo.HighlightBackground);

			// Each list element is written only when its source list is non-empty, and entries
			// whose ToXml returns null are skipped, so a list element can still end up with no
			// children.
			if (screenInfo.ParameterList.Count > 0)
			{
				var parmListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "parameter-list", string.Empty);
				foreach (var parameter in screenInfo.ParameterList)
				{
					var subNode2 = parameter.ToXml();
					if (subNode2 != null)
					{
						parmListNode.Add(subNode2);
					}
				}
			}

			if (screenInfo.FieldList.Count > 0)
			{
				var fieldListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "field-list", string.Empty);
				foreach (var screenField in screenInfo.FieldList)
				{
					subNode = screenField.ToXml();
					if (subNode != null)
					{
						fieldListNode.Add(subNode);
					}
				}
			}
			if (screenInfo.AccessList.Count > 0)
			{
				var accessListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "accesslist", string.Empty);
				foreach (var accessInfo in screenInfo.AccessList)
				{
					subNode = ((AccessInfo)accessInfo).ToXml();
					if (subNode != null)
					{
						accessListNode.Add(subNode);
					}
				}
			}
			return xmlNode;
		}

		/// <summary>
		/// Adds a child named appearanceNodeName under subNode with foreground and background RGB
		/// strings, and returns that child.
		/// </summary>
		public static XElement CreateAppearanceNode(XElement subNode, string appearanceNodeName, PelnemexColor foregroundColor, PelnemexColor backgroundColor)
		{
			var appearanceSubNode = PelnemexDocumentationXml.CreateSubNode(subNode, appearanceNodeName, string.Empty);
			PelnemexDocumentationXml.CreateSubNode(appearanceSubNode, "foreground", foregroundColor.RgbString());
			PelnemexDocumentationXml.CreateSubNode(appearanceSubNode, "background", backgroundColor.RgbString());
			return appearanceSubNode;
		}

		#endregion
	}
}
