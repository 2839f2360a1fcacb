/*
 * Converts a database field definition into a "field" documentation element. The element covers
 * the tag, the names in each language, enumeration values, group, length, type, access rights,
 * link settings, Z39.50 and MARC mapping, defaults, method and label texts, language tags,
 * automatic numbering and several flags. Some optional groups are first built detached with
 * CreateElement and attached only once they reach a set number of children; the others are added
 * at once with CreateSubNode. Language attributes are positional indexes from a single counter
 * that each text loop resets to zero. The result is never null.
 */
#region using directives

using System.Xml.Linq;
using System.Linq;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the FieldInfo object with Xml serialization methods
	/// </summary>
	public static class FieldInfoExtensions
	{
		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="fieldInfo">The object to serialize</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this FieldInfo fieldInfo)
		{
			// the field entry node
			XElement node = PelnemexDocumentationXml.CreateElement("field", string.Empty);
			
			// the tag
			PelnemexDocumentationXml.CreateSubNode(node, "tag", fieldInfo.Tag, false);

			// the names
			XElement nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "name-list", string.Empty);
			// This counter is shared by every text loop below and is reset to zero before each
			// one. Each language attribute is therefore the item's position within its own list.
			int language = 0;
			foreach (LanguageText languageText in fieldInfo.TextList)
			{
				XElement subNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "field-name", languageText.Text);
				PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
				language++;
			}

			// if an enumeration
			if (fieldInfo.IsEnumeration)
			{
				// nameListNode is reused throughout the method as the current section element;
				// each assignment moves on to a new section.
				nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "enumeration-list", string.Empty);
				foreach (EnumerationValueInfo enumerationValueInfo in fieldInfo.EnumerationValueList)
				{
					XElement enumerationValueNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "enumerationValue", string.Empty);
					// The option attribute carries the enumeration's NeutralValue, and the
					// translated texts become child value elements.
					PelnemexDocumentationXml.SetAttribute(enumerationValueNode, "option", enumerationValueInfo.NeutralValue);

					// The counter is reset for each enumeration value, so every value's texts are
					// numbered from 0 again.
					language = 0;
					foreach (LanguageText languageText in enumerationValueInfo.TextList)
					{
						XElement subNode = PelnemexDocumentationXml.CreateSubNode(enumerationValueNode, "value", languageText.Text);
						PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
						language++;
					}
				}
			}

			PelnemexDocumentationXml.CreateSubNode(node, "group", fieldInfo.GroupName, false);
			PelnemexDocumentationXml.CreateSubNode(node, "length", fieldInfo.Length.ToString());
			// As for the data source type, the element text is the numeric enum value and the name
			// attribute is the enum name.
			nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "type", ((int)fieldInfo.Type).ToString());
			PelnemexDocumentationXml.SetAttribute(nameListNode, "name", fieldInfo.Type.ToString());
			PelnemexDocumentationXml.CreateSubNode(node, "repeated", fieldInfo.Repeated.ToString(), false);
			PelnemexDocumentationXml.CreateSubNode(node, "notes", fieldInfo.Notes, false);
			
			// the access list
			if (fieldInfo.AccessList.Count > 0)
			{
				nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "accesslist", string.Empty);
				foreach (IAccessInfo accessInfo in fieldInfo.AccessList)
				{
					XElement accessInfoNode = ((AccessInfo)accessInfo).ToXml();
					if (accessInfoNode != null)
						nameListNode.Add(accessInfoNode);
				}
			}

			// the link information
			nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "link-info", string.Empty);
			// The linked attribute is written even for unlinked fields, so "False" appears
			// explicitly. The link details below are only written when the field is linked.
			PelnemexDocumentationXml.SetAttribute(nameListNode, "linked", fieldInfo.IsLinked.ToString());

			if (fieldInfo.IsLinked)
			{
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "database", fieldInfo.LinkedDatabasePath, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "linkedindextag", fieldInfo.LinkIndexTag, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "dataset", fieldInfo.LinkedDataset, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "linkeddomainname", fieldInfo.LinkDomainName, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "linkdomainnametag", fieldInfo.LinkDomainTag, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "forwardreferencetag", fieldInfo.LinkRefTag, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "backwardreferencetag", fieldInfo.LinkReverseTag, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "strictvalidation", fieldInfo.LinkStrictValidation.ToString());
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "forcingallowed", fieldInfo.LinkForcingAllowed.ToString());
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "multioccurrencelink", fieldInfo.MultiOccurrenceLink.ToString());
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "forceintodatasettag", fieldInfo.ForceInDatasetTag, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "filterprocedure", fieldInfo.FilterAdapl, false);

				// The relational tag list is built detached and only added below if enough of its
				// five tags produced children.
				XElement relationalListNode = PelnemexDocumentationXml.CreateElement("relational-tag-list", string.Empty);
				PelnemexDocumentationXml.CreateSubNode(relationalListNode, "preferredtag", fieldInfo.PreferredTag, false);
				PelnemexDocumentationXml.CreateSubNode(relationalListNode, "equivalenttag", fieldInfo.EquivalentTag, false);
				PelnemexDocumentationXml.CreateSubNode(relationalListNode, "broadertag", fieldInfo.BroaderTag, false);
				PelnemexDocumentationXml.CreateSubNode(relationalListNode, "narrowertag", fieldInfo.NarrowerTag, false);
				PelnemexDocumentationXml.CreateSubNode(relationalListNode, "semanticfactortag", fieldInfo.SemanticFactorTag, false);

				// The list is attached only with two or more child elements. A field with just one
				// relational tag, for example a preferred tag alone, gets no relational-tag-list.
				if (relationalListNode.Elements().Count() > 1)
					nameListNode.Add(relationalListNode);

				// merge lists
				if (fieldInfo.MergeTagList.Count > 0)
				{
					XElement mergeTagListNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "mergetags", string.Empty);
					foreach (IMergeInfo mergetagInfo in fieldInfo.MergeTagList)
					{
						// Every entry in MergeTagList must be a MergeInfo, or this cast throws
						// InvalidCastException. The same holds for the merge list and write-back
						// lists below.
						MergeInfo mergetagInfo2 = (MergeInfo)mergetagInfo;

						XElement mergetagNode = PelnemexDocumentationXml.CreateSubNode(mergeTagListNode, "tagpair", string.Empty);
						PelnemexDocumentationXml.CreateSubNode(mergetagNode, "source", mergetagInfo2.Source);
						PelnemexDocumentationXml.CreateSubNode(mergetagNode, "destination", mergetagInfo2.Destination);
					}
				}

				if (fieldInfo.MergeListList.Count > 0)
				{
					// Merge lists use the same tagpair/source/destination shape as merge tags and
					// differ only in the container name.
					XElement mergeListListNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "mergelists", string.Empty);
					foreach (IMergeInfo mergelistInfo in fieldInfo.MergeListList)
					{
						MergeInfo mergelistInfo2 = (MergeInfo)mergelistInfo;

						XElement mergelistNode = PelnemexDocumentationXml.CreateSubNode(mergeListListNode, "tagpair", string.Empty);
						PelnemexDocumentationXml.CreateSubNode(mergelistNode, "source", mergelistInfo2.Source);
						PelnemexDocumentationXml.CreateSubNode(mergelistNode, "destination", mergelistInfo2.Destination);
					}
				}

				if (fieldInfo.WriteBackTagList.Count > 0)
				{
					XElement writeBackTagListNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "writebacktags", string.Empty);
					foreach (IMergeInfo writebacktagInfo in fieldInfo.WriteBackTagList)
					{
						MergeInfo writebacktagInfo2 = (MergeInfo)writebacktagInfo;

                        XElement writebacktagNode = PelnemexDocumentationXml.CreateSubNode(writeBackTagListNode, "tagpair", string.Empty);
                        PelnemexDocumentationXml.CreateSubNode(writebacktagNode, "source", writebacktagInfo2.Source);
                        PelnemexDocumentationXml.CreateSubNode(writebacktagNode, "destination", writebacktagInfo2.Destination);
					}
				}

				// The link screens are collected detached, as the relational tags are, and share
				// the same two-child rule.
				XElement linkScreensNode = PelnemexDocumentationXml.CreateElement("linkscreens", string.Empty);
				PelnemexDocumentationXml.CreateSubNode(linkScreensNode, "search-screen", fieldInfo.SearchScreen, false);
				PelnemexDocumentationXml.CreateSubNode(linkScreensNode, "link-screen", fieldInfo.LinkScreen, false);
				PelnemexDocumentationXml.CreateSubNode(linkScreensNode, "zoom-screen", fieldInfo.ZoomScreen, false);
				PelnemexDocumentationXml.CreateSubNode(linkScreensNode, "edit-screen", fieldInfo.EditScreen, false);

				// With only one of the four screens present, the linkscreens element is dropped.
				// Two or more are needed.
				if (linkScreensNode.Elements().Count() > 1)
					nameListNode.Add(linkScreensNode);
			}

            // the z3950 access information
            nameListNode = PelnemexDocumentationXml.CreateElement("z3950", string.Empty);
			// A use attribute of 0 is treated as unset and is not written, so 0 itself can never
			// appear in the output.
			if (fieldInfo.Z3950UseAttribute != 0)
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "use-attribute", fieldInfo.Z3950UseAttribute.ToString());
			PelnemexDocumentationXml.CreateSubNode(nameListNode, "grs1-tagpath", fieldInfo.Z3950Grs1TagPath, false);
			PelnemexDocumentationXml.CreateSubNode(nameListNode, "marc-tag", fieldInfo.MarcTag, false);

			// The z3950 element needs at least two of use-attribute, grs1-tagpath and marc-tag. A
			// field with only a MARC tag, for example, gets no z3950 element.
			if (nameListNode.Elements().Count() > 1)
				node.Add(nameListNode);

			// default values
			nameListNode = PelnemexDocumentationXml.CreateElement("default-values", string.Empty);
			// The type attribute is set before the branch, so any default-values element that gets
			// attached always carries its type.
			PelnemexDocumentationXml.SetAttribute(nameListNode, "type", fieldInfo.DefaultType.ToString());

			// For Value defaults the element is added only if it has at least one name child. For
			// None and AutomaticSerialNumber it is left out. For every other type it is added with
			// only its type attribute and no children.
			if (fieldInfo.DefaultType == DefaultType.Value)
			{
				language = 0;
				foreach (LanguageText languageText in fieldInfo.DefaultsList)
				{
					XElement subNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "name", languageText.Text, false);
					PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
					language++;
				}
				if (nameListNode.Elements().Count() > 0)
					node.Add(nameListNode);
			}
			else if (fieldInfo.DefaultType != DefaultType.None && fieldInfo.DefaultType != DefaultType.AutomaticSerialNumber)
				node.Add(nameListNode);
			
			// the method (export link) text list
			nameListNode = PelnemexDocumentationXml.CreateElement("method-texts", string.Empty);
			// Each method text is numbered by its position. Three texts give language "0", "1" and
			// "2".
			language = 0;
			foreach (LanguageText languageText in fieldInfo.MethodTextList)
			{
				XElement subNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "name-text", languageText.Text);
				PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
				language++;
			}
			// The method-texts element is attached only with two or more texts. A field with a
			// single method text gets none.
			if (nameListNode.Elements().Count() > 1)
				node.Add(nameListNode);

			// the label list
			nameListNode = PelnemexDocumentationXml.CreateElement("screen-label-texts", string.Empty);
			language = 0;
			foreach (LanguageText languageText in fieldInfo.ScreenLabelTextList)
			{
				XElement subNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "name", languageText.Text);
				PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
				language++;
			}

			// The label texts follow the same rule: a single screen label is not written.
			if (nameListNode.Elements().Count() > 1)
				node.Add(nameListNode);

			// language tags
			nameListNode = PelnemexDocumentationXml.CreateElement("language-tags", string.Empty);
			language = 0;
			foreach (ILanguageTagInfo languageTagInfo in fieldInfo.LanguageTagList)
			{
				// Every entry in LanguageTagList must be a LanguageTagInfo, or this cast throws
				// InvalidCastException.
				LanguageTagInfo languageTagInfo2 = (LanguageTagInfo)languageTagInfo;
				XElement subNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "tag", languageTagInfo2.Tag);
				PelnemexDocumentationXml.SetAttribute(subNode, "language", language.ToString());
				language++;
			}
			// The language tags also need at least two entries; a single tag is left out.
			if (nameListNode.Elements().Count() > 1)
				node.Add(nameListNode);

			// automatic assignment
			if (fieldInfo.AutoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.DerivalEvaluateAlways ||
			    fieldInfo.AutoNumberCalculateMoment == AutomaticNumberAssignmentMomentType.DerivalEvaluateNonValue)
			{
				// Automatic numbering is written only for the two derival moments. For any other
				// moment the whole section is omitted, even if start and increment values are set.
				nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "automatic-numbering", string.Empty);
				// The moment and the assignment type are each stored as a numeric value plus an
				// enum-name attribute.
				XElement momentNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "assignment-moment", ((int)fieldInfo.AutoNumberCalculateMoment).ToString());
				PelnemexDocumentationXml.SetAttribute(momentNode, "name", fieldInfo.AutoNumberCalculateMoment.ToString());
				XElement assignmentTypeNode = PelnemexDocumentationXml.CreateSubNode(nameListNode, "assignment-type", ((int)fieldInfo.AutoNumberAssignment).ToString());
				PelnemexDocumentationXml.SetAttribute(assignmentTypeNode, "name", fieldInfo.AutoNumberAssignment.ToString());
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "startstring", fieldInfo.AutoNumberStartString, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "endstring", fieldInfo.AutoNumberEndString, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "formatstring", fieldInfo.AutoNumberFormatString, false);
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "start-value", fieldInfo.AutoNumberStartValue.ToString());
				PelnemexDocumentationXml.CreateSubNode(nameListNode, "increment-value", fieldInfo.AutoNumberIncrement.ToString());
			}

			// exchangeable
			nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "exchangeable", System.Convert.ToInt32(fieldInfo.Exchangeable).ToString());
			// The exchangeable element holds Convert.ToInt32 of the value, and the name attribute
			// holds its ToString form.
			PelnemexDocumentationXml.SetAttribute(nameListNode, "name", fieldInfo.Exchangeable.ToString());
			
			// the sort order flag
			nameListNode = PelnemexDocumentationXml.CreateSubNode(node, "sort", ((int)fieldInfo.SortOrder).ToString());
			// The sort order follows the same numeric-value-plus-name pattern.
			PelnemexDocumentationXml.SetAttribute(nameListNode, "name", fieldInfo.SortOrder.ToString());

			// These three flags are always written, whatever their values, and end the element
			// because children follow the order of the calls.
			PelnemexDocumentationXml.CreateSubNode(node, "multilingual", fieldInfo.IsMultiLingual.ToString());
			PelnemexDocumentationXml.CreateSubNode(node, "hidefromlist", fieldInfo.DoNotShowInList.ToString());
			PelnemexDocumentationXml.CreateSubNode(node, "presentationformat", fieldInfo.PresentationFormat.ToString());

			// The field element is always returned. Only its optional groups may be missing.
			return node;
		}
		
	}
}
