/*
 * Turns an ImportJobInfo into an importjob-info XML element for documentation output, building
 * every node through PelnemexDocumentationXml. The element holds the job's path and file metadata,
 * name and description, a source section and a destination section, and the processing flags. An
 * update-options section is added only when an update tag is set. A mapping-list closes the
 * element with one map per source/destination pair. When a destination database is named, it is
 * opened through the IIOAdapter so each mapping can also carry the destination field's description
 * in the requested language.
 */
using System.IO;
using System.Xml.Linq;

using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.ImportJob;

namespace Pelnemex.Setup.Helper.Extensions
{
	public static class ImportJobInfoExtensions
	{
		/// <summary>
		/// currentLanguage defaults to the enum's zero value and only affects the field-name text
		/// of mappings whose destination field is found.
		/// </summary>
		public static XElement ToXml(this ImportJobInfo importJobinfo, IIOAdapter ioAdapter, LanguageType currentLanguage = default(LanguageType))
		{
            XElement rootNode = PelnemexDocumentationXml.CreateElement("importjob-info", string.Empty);

            PelnemexDocumentationXml.CreateSubNode(rootNode, "path", importJobinfo.PhysicalPath);
			PelnemexDocumentationXml.AddFileMetadataNodes(rootNode, importJobinfo.PhysicalPath);

            PelnemexDocumentationXml.CreateSubNode(rootNode, "name", importJobinfo.Name);
            PelnemexDocumentationXml.CreateSubNode(rootNode, "description", importJobinfo.Description);

            XElement currentNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "source", string.Empty);
            // Enums are written twice: the numeric value as element text and the member name in an
            // enum-name attribute.
            XElement listNode = PelnemexDocumentationXml.CreateSubNode(currentNode, "file-type", ((int)importJobinfo.InputFileType).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "enum-name", importJobinfo.InputFileType.ToString());
            PelnemexDocumentationXml.CreateSubNode(currentNode, "file", importJobinfo.InputFile);

            currentNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "destination", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(currentNode, "directory", importJobinfo.DestinationDirectory);
            PelnemexDocumentationXml.CreateSubNode(currentNode, "database", importJobinfo.DestinationDatabase);
            PelnemexDocumentationXml.CreateSubNode(currentNode, "dataset", importJobinfo.DestinationDataset);

            // The update-options section exists only for a non-empty UpdateTag; without one, tag,
            // add-new-records and delete-old-fields are not written at all.
            if (importJobinfo.UpdateTag.Length > 0)
            {
                currentNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "update-options", string.Empty);
                PelnemexDocumentationXml.CreateSubNode(currentNode, "tag", importJobinfo.UpdateTag);
                PelnemexDocumentationXml.CreateSubNode(currentNode, "add-new-records", importJobinfo.AddNewRecords.ToString());
                listNode = PelnemexDocumentationXml.CreateSubNode(currentNode, "delete-old-fields", ((int)importJobinfo.DeleteOldTags).ToString());
                PelnemexDocumentationXml.SetAttribute(listNode, "enum-name", importJobinfo.DeleteOldTags.ToString());
            }

			currentNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "processing", string.Empty);
			PelnemexDocumentationXml.CreateSubNode(currentNode, "process-links", importJobinfo.ProcessLinks.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "clear-database", importJobinfo.ClearDatabase.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "forcing-always-allowed", importJobinfo.ForcingAlwaysAllowed.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "ignore-priref", importJobinfo.IgnorePriref.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "milestone", importJobinfo.MileStone.ToString());
            PelnemexDocumentationXml.CreateSubNode(currentNode, "adapl", importJobinfo.Adapl);
			PelnemexDocumentationXml.CreateSubNode(currentNode, "input-buffer-size", importJobinfo.InputBufferSize.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "wordwrap-length", importJobinfo.WordWrapLength.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "import-database", importJobinfo.ImportDatabaseFile.ToString());
			PelnemexDocumentationXml.CreateSubNode(currentNode, "auto-reindex", importJobinfo.ReIndexAutomatically.ToString());

			// The destination directory is resolved relative to the folder of the job file: for a
			// job at C:\jobs\a.imp and directory data the result is C:\jobs\data, while an
			// absolute directory replaces the job folder, as Path.Combine does.
			string fullDirPath = Path.Combine(Path.GetDirectoryName(importJobinfo.PhysicalPath), importJobinfo.DestinationDirectory);
			// A blank database name leaves dbInfo null, and the mapping loop then writes no
			// field-name nodes; otherwise the database file is looked up in the resolved directory
			// with validation turned on.
			IPelnemexDatabaseInfo dbInfo = string.IsNullOrWhiteSpace(importJobinfo.DestinationDatabase) ? null : DatabaseInfo.CreateDatabaseInfo(Path.Combine(fullDirPath, importJobinfo.DestinationDatabase), ioAdapter, validate: true);
			if (dbInfo != null && !string.IsNullOrWhiteSpace(importJobinfo.DestinationDataset))
			{
				// The dataset is only applied when one is named, and it is set here so it is
				// already in place when the loop below calls FindFieldInfo.
				dbInfo.CurrentDataset = importJobinfo.DestinationDataset;
			}

            currentNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "mapping-list", string.Empty);

			foreach (ImportPairInfo currendtpair in importJobinfo.MappingList)
			{
                listNode = PelnemexDocumentationXml.CreateSubNode(currentNode, "map", string.Empty);
                PelnemexDocumentationXml.CreateSubNode(listNode, "source", currendtpair.Source);
                PelnemexDocumentationXml.CreateSubNode(listNode, "destination", currendtpair.Destination);

				// field-name is written only when the database is known and the destination field
				// is found, so a map element may lack it; comment is written for every pair.
				if (dbInfo != null)
				{
					IFieldInfo fieldInfo = dbInfo.FindFieldInfo(currendtpair.Destination);

					if (fieldInfo != null)
					{
						string fieldName = fieldInfo.GetDescription(currentLanguage);
						PelnemexDocumentationXml.CreateSubNode(listNode, "field-name", fieldName);
					}
				}

                PelnemexDocumentationXml.CreateSubNode(listNode, "comment", currendtpair.Comment);
			}

			return rootNode;
		}
	}
}
