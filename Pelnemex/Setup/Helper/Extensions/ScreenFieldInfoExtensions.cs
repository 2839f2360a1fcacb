/*
 * Turns one screen field into a detached "screen-field" XML element for documentation output. A
 * "type" child is written first, holding the field type's integer value with its enum name as an
 * attribute. The field type then decides which other children follow: position, size, group
 * number, per-language texts, colour pairs, and for data fields a nested text/data pair with edit
 * and validation settings. Private helpers write the shared top/left, width/height and text-list
 * nodes, and colour pairs go through ScreenInfoExtensions.CreateAppearanceNode.
 * ScreenInfoExtensions.ToXml calls this once per field and adds each result under "field-list".
 */
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Screen;
using System;
using System.Xml.Linq;

namespace Pelnemex.Setup.Helper.Extensions
{
	public static class ScreenFieldInfoExtensions
	{

		#region Public Methods

		public static XElement ToXml(this ScreenFieldInfo screenFieldInfo)
		{
			XElement appearanceListNode = PelnemexDocumentationXml.CreateElement("screen-field", string.Empty);
			// node is kept so the name attribute can be set on it; for example, a field of type
			// Data gets a "type" element whose text is the enum's integer and whose name attribute
			// is "Data".
			XElement node = PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "type", ((int)screenFieldInfo.Type).ToString());
			PelnemexDocumentationXml.SetAttribute(node, "name", screenFieldInfo.Type.ToString());
			switch (screenFieldInfo.Type)
			{
				case ScreenObjectType.Calculation:
					CreateDataLocationNode(appearanceListNode, screenFieldInfo);
					CreateSizeNode(appearanceListNode, screenFieldInfo);
					// A group number is written only when it is positive, so 0 or a negative value
					// leaves the element out.
					if (screenFieldInfo.FieldGroup > 0)
					{ 
						PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "group-number", screenFieldInfo.FieldGroup.ToString());
					}
					CreateTextListNode(appearanceListNode, screenFieldInfo);
					ScreenInfoExtensions.CreateAppearanceNode(appearanceListNode, "appearance", screenFieldInfo.TextForeground, screenFieldInfo.TextBackground);
					break;
				case ScreenObjectType.Data:
					// The label block is written only when the label has a position other than row
					// 0, column 0; such a field gets no label texts and no text colours.
					if (screenFieldInfo.TextRow > 0 || screenFieldInfo.TextColumn > 0)
					{
						node = PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "text", string.Empty);
						PelnemexDocumentationXml.CreateSubNode(node, "top", screenFieldInfo.TextRow.ToString());
						PelnemexDocumentationXml.CreateSubNode(node, "left", screenFieldInfo.TextColumn.ToString());
						// node now refers to the text-list element, so the label's appearance
						// block is nested inside text-list rather than beside it.
						node = CreateTextListNode(node, screenFieldInfo);
						ScreenInfoExtensions.CreateAppearanceNode(node, "appearance", screenFieldInfo.TextForeground, screenFieldInfo.TextBackground);
					}
					// Position, colours and every edit and validation setting of a data field go
					// inside this "data" element, not on screen-field.
					node = PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "data", string.Empty);
					CreateDataLocationNode(node, screenFieldInfo);
					ScreenInfoExtensions.CreateAppearanceNode(node, "appearance", screenFieldInfo.DataForeground, screenFieldInfo.DataBackground);
					PelnemexDocumentationXml.CreateSubNode(node, "tag", screenFieldInfo.Tag, false);
					if (screenFieldInfo.FieldGroup > 0)
					{
						PelnemexDocumentationXml.CreateSubNode(node, "group-number", screenFieldInfo.FieldGroup.ToString());
					}
					// The length is the field's Columns value.
					PelnemexDocumentationXml.CreateSubNode(node, "length", screenFieldInfo.Columns.ToString());
					// Each enum setting uses the same pattern as the top "type" node: the integer
					// as element text and the enum name as a "name" attribute.
					PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(node, "editable", ((int)screenFieldInfo.EditAccess).ToString()), "name", screenFieldInfo.EditAccess.ToString());
					PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(node, "repeated", ((int)screenFieldInfo.Repeatability).ToString()), "name", screenFieldInfo.Repeatability.ToString());
					PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(node, "justification", ((int)screenFieldInfo.Justification).ToString()), "name", screenFieldInfo.Justification.ToString());
					PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(node, "type", ((int)screenFieldInfo.DataType).ToString()), "name", screenFieldInfo.DataType.ToString());
					PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(node, "validation", ((int)screenFieldInfo.Validation).ToString()), "name", screenFieldInfo.Validation.ToString());
					PelnemexDocumentationXml.CreateSubNode(node, "regular-expression", screenFieldInfo.RegularExpression, false);
					PelnemexDocumentationXml.CreateSubNode(node, "zoom-screen", screenFieldInfo.ZoomScreen, false);
					PelnemexDocumentationXml.CreateSubNode(node, "zoom-edit-screen", screenFieldInfo.ZoomEditScreen, false);
					break;
				// Group fields get position, texts and text colours, but no size and no tag.
				case ScreenObjectType.Group:
					CreateDataLocationNode(appearanceListNode, screenFieldInfo);
					CreateTextListNode(appearanceListNode, screenFieldInfo);
					ScreenInfoExtensions.CreateAppearanceNode(appearanceListNode, "appearance", screenFieldInfo.TextForeground, screenFieldInfo.TextBackground);
					if (screenFieldInfo.FieldGroup > 0)
					{
						PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "group-number", screenFieldInfo.FieldGroup.ToString());
					}
					break;
				// Hyperlinks get position, size, tag, group number and repetition, but no texts or
				// colours.
				case ScreenObjectType.Hyperlink:
					CreateDataLocationNode(appearanceListNode, screenFieldInfo);
					CreateSizeNode(appearanceListNode, screenFieldInfo);
					PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "tag", screenFieldInfo.Tag, false);
					if (screenFieldInfo.FieldGroup > 0)
					{
						PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "group-number", screenFieldInfo.FieldGroup.ToString());
					}
					PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "repeated", ((int)screenFieldInfo.Repeatability).ToString()), "name", screenFieldInfo.Repeatability.ToString());
					break;
				// An included screen has no position or size, only its tag and texts.
				case ScreenObjectType.IncludeScreen:
					PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "tag", screenFieldInfo.Tag, false);
					CreateTextListNode(appearanceListNode, screenFieldInfo);
					break;
				case ScreenObjectType.InlineImage:
					CreateDataLocationNode(appearanceListNode, screenFieldInfo);
					CreateSizeNode(appearanceListNode, screenFieldInfo);
					PelnemexDocumentationXml.CreateSubNode(appearanceListNode, "tag", screenFieldInfo.Tag, false);
					CreateTextListNode(appearanceListNode, screenFieldInfo);
					break;
				// Tree, MultiSelect, InlineSvg, InlineReport and any unlisted type produce only
				// the "type" child.
				case ScreenObjectType.Tree:
					break;
				case ScreenObjectType.MultiSelect:
					break;
				case ScreenObjectType.InlineSvg:
					break;
				case ScreenObjectType.InlineReport:
					break;
				default:
					break;
			}
			return appearanceListNode;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Width is DataRow minus TextRow and height is DataColumn minus TextColumn; for example,
		/// DataRow 10, TextRow 4, DataColumn 20, TextColumn 5 gives width 6 and height 15.
		/// </summary>
		private static void CreateSizeNode(XElement xmlNode, ScreenFieldInfo screenFieldInfo)
		{
			PelnemexDocumentationXml.CreateSubNode(xmlNode, "width", (screenFieldInfo.DataRow - screenFieldInfo.TextRow).ToString());
			PelnemexDocumentationXml.CreateSubNode(xmlNode, "height", (screenFieldInfo.DataColumn - screenFieldInfo.TextColumn).ToString());
		}

		/// <summary>
		/// The language attribute is the text's position in TextList, counted from 0. An empty list
		/// still writes an empty text-list element. The element is returned so callers can nest
		/// more nodes under it.
		/// </summary>
		private static XElement CreateTextListNode(XElement xmlNode, ScreenFieldInfo screenFieldInfo)
		{
			XElement textListNode = PelnemexDocumentationXml.CreateSubNode(xmlNode, "text-list", string.Empty);
			var index = 0;
			foreach (var languageText in screenFieldInfo.TextList)
			{  
				PelnemexDocumentationXml.SetAttribute(PelnemexDocumentationXml.CreateSubNode(textListNode, "text", languageText.Text), "language", index.ToString());
				index++;
			}
			return textListNode;	
		}

		/// <summary>
		/// top and left are taken from DataRow and DataColumn and added straight to the node passed
		/// in, which is screen-field itself for most types and the "data" element for data fields.
		/// </summary>
		private static void CreateDataLocationNode(XElement subNode, ScreenFieldInfo screenFieldInfo)
		{
			PelnemexDocumentationXml.CreateSubNode(subNode, "top", screenFieldInfo.DataRow.ToString());
			PelnemexDocumentationXml.CreateSubNode(subNode, "left", screenFieldInfo.DataColumn.ToString());
		}

		#endregion
	}
}
