#region using directives

using System.Xml.Linq;
using Pelnemex.Interfaces;
using Pelnemex.Setup.ExportJob;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the ExportJobInfo object with Xml serialization methods
	/// </summary>
	public static class ExportJobInfoExtensions
	{
		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="exportJobInfo">The object to serialize</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this ExportJobInfo exportJobInfo)
		{
			// the root element
			XElement node = PelnemexDocumentationXml.CreateElement("exportjob-info", string.Empty);
			// Always returns an element. Nothing here depends on the job's values, and no optional
			// flag is passed to CreateSubNode.
			PelnemexDocumentationXml.CreateSubNode(node, "path", exportJobInfo.PhysicalPath);

			// meta data
			PelnemexDocumentationXml.AddFileMetadataNodes(node, exportJobInfo.PhysicalPath);
			PelnemexDocumentationXml.CreateSubNode(node, "name", exportJobInfo.Name);
			PelnemexDocumentationXml.CreateSubNode(node, "description", exportJobInfo.Description);

			// the source info
			XElement sourceNode = PelnemexDocumentationXml.CreateSubNode(node, "source", string.Empty);
			PelnemexDocumentationXml.CreateSubNode(sourceNode, "directory", exportJobInfo.SourceDirectory);
			PelnemexDocumentationXml.CreateSubNode(sourceNode, "database", exportJobInfo.SourceDatabase);
			PelnemexDocumentationXml.CreateSubNode(sourceNode, "dataset", exportJobInfo.SourceDataset);

			PelnemexDocumentationXml.CreateSubNode(node, "destination", exportJobInfo.DestinationFile);

			// the processing options
			XElement processingNode = PelnemexDocumentationXml.CreateSubNode(node, "processing", string.Empty);
			// Options use ToString, so their text follows each type's own formatting, e.g. a bool
			// gives "True" or "False".
			PelnemexDocumentationXml.CreateSubNode(processingNode, "process-links", exportJobInfo.ProcessLinks.ToString());
			PelnemexDocumentationXml.CreateSubNode(processingNode, "milestone", exportJobInfo.Milestone.ToString());
			PelnemexDocumentationXml.CreateSubNode(processingNode, "from-date", exportJobInfo.FromDate);

			return node;
		}
		
	}
}
