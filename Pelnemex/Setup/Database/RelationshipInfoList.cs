/*
 * Builds relationship descriptions for a database from its link-ref fields, and adds them to this
 * list. For each linked field that has relation text, one RelationshipInfo is created. It gets
 * parent and foreign keys, a display format, and forward and reverse captions. The reverse
 * captions prefix the data source's own text and fill any "{0}" placeholder. The list's
 * ShowLinkedFields flag gates the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Application;

namespace Pelnemex.Setup.Database
{
	public class RelationshipInfoList : List<RelationshipInfo>
	{
		public PelnemexPath DatabasePath { get; set; }

		public bool ShowLinkedFields { get; set; }

		public bool VisibleByDefault { get; set; }

		/// <summary>
		/// Returns the first relationship with the given id, or null when none matches.
		/// </summary>
		public RelationshipInfo this[string id] => this.FirstOrDefault(i => i.Id == id);

		public void AddForwardRelationships(string dataPath, DatabaseInfo databaseInfo, DataSourceInfo dataSource, bool useLRef)
		{
			// With ShowLinkedFields off, nothing is added and the list is left unchanged.
			if (!ShowLinkedFields)
			{
				return;
			}

			foreach (var iFieldInfo in databaseInfo.FieldInfoCollection.Values)
			{
				if (!iFieldInfo.IsLinkRef)
				{
					continue;
				}

				var linkedField = databaseInfo.GetByLinkRef(iFieldInfo.Tag);
				if (linkedField == null)
				{
					continue;
				}

				// Ids are the linked field's tag, so a second link-ref field that resolves to the
				// same linked field is skipped.
				if (this.Any(i => i.Id == linkedField.Tag))
				{
					continue;
				}

				// A linked field with only blank forward and blank reverse texts yields no
				// relationship.
				if (!linkedField.RelationTextList.Any(t => !string.IsNullOrWhiteSpace(t.Text)) &&
					!linkedField.ReverseRelationTextList.Any(rt => !string.IsNullOrWhiteSpace(rt.Text)))
				{
					continue;
				}
					
				var path = new PelnemexPath(
					linkedField.LinkedDatabasePath);
				var format = linkedField.RelationFormatString;
				var formatUsesLinkField = false;
				if (string.IsNullOrEmpty(format))
				{
					// Without a format string, the linked field's own tag is used as a
					// placeholder, for example tag "ti" gives "%ti%".
					format = "%" + linkedField.Tag + "%";
					formatUsesLinkField = true;
				}

				var foreignKey = "%0";
				var foreignReverseKey = iFieldInfo.Tag;
				// The reverse key defaults to the link-ref tag itself; without LRef, a matching
				// link tag supplies both the reverse key and the foreign index tag.
				if (!useLRef)
				{
					var lLink = databaseInfo.FindLinkRefTag(iFieldInfo.Tag);
					if (lLink != null)
					{
						foreignReverseKey = lLink.Tag;
						foreignKey = lLink.LinkIndexTag;
					}
				}

				var relationship = new RelationshipInfo
				{
					Id = linkedField.Tag,
					DataFolder = dataPath,
					ParentDatabase = dataSource.DatabaseName,
					ParentDataSet = dataSource.DatasetName,
					ParentForeignKeyTag = iFieldInfo.Tag,
					ParentForeignReverseKeyTag = foreignReverseKey,
					ForeignDatabase = path.BaseName,
					ForeignDataSet = path.CurrentDataset,
					ForeignTag = foreignKey,
					Format = format,
					FormatUsesLinkField = formatUsesLinkField,
					ReverseScreen = linkedField.DetailScreen,
					VisibleByDefault = true
				};
				relationship.TextList.SetText(iFieldInfo.TextList);
				relationship.TextList.MergeText(linkedField.RelationTextList);
				foreach (ILanguageText text in relationship.TextList)
				{
					// Each language first gets "<data source text> > <relation text>"; the linked
					// field's own reverse texts then merge over these.
					var neutralText = $"{dataSource.TextList.GetText(text.Language)} > {text.Text}";
					relationship.ReverseTextList.SetText(text.Language, neutralText);
				}
				relationship.ReverseTextList.MergeText(linkedField.ReverseRelationTextList);
				foreach (ILanguageText text in relationship.ReverseTextList)
				{
					// Fills "{0}" with the dataset caption in parentheses; for example, "Used in
					// {0}" with caption "Objects" becomes "Used in (Objects)". With no dataset
					// name, the placeholder becomes empty.
					if (!text.Text.Contains("{0}"))
					{
						continue;
					}

					var newText = string.Empty;
					if (!string.IsNullOrEmpty(dataSource.DatasetName))
					{
						newText = string.Format(text.Text, "(" + dataSource.TextList.GetText(text.Language) + ")");
					}
					else
					{
						newText = string.Format(text.Text, string.Empty);
					}
					relationship.ReverseTextList.SetText(text.Language, newText);
				}
				// Each direction is enabled only when its own text list has at least one non-blank
				// entry.
				relationship.Enabled = linkedField.RelationTextList.Any(t => !string.IsNullOrWhiteSpace(t.Text));
				relationship.ReverseRelationshipEnabled = linkedField.ReverseRelationTextList.Any(rt => !string.IsNullOrWhiteSpace(rt.Text));
				Add(relationship);
			}
		}
	}
}
