#region using directives

using System.Xml.Linq;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the DatasetInfo object with Xml serialization methods
	/// </summary>
	public static class DatasetInfoExtensions
	{
		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="datasetInfo">The object to serialize</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this DatasetInfo datasetInfo)
		{
			XElement node = PelnemexDocumentationXml.CreateElement("dataset", string.Empty);
			PelnemexDocumentationXml.CreateSubNode(node, "name", datasetInfo.Name, false);
			// Both limits are always written, including a value of 0.
			PelnemexDocumentationXml.CreateSubNode(node, "lower-limit", datasetInfo.LowerLimit.ToString());
			PelnemexDocumentationXml.CreateSubNode(node, "upper-limit", datasetInfo.UpperLimit.ToString());

			// The access list element appears only when the dataset has entries. The AccessInfo
			// cast throws for other IAccessInfo types.
			if (datasetInfo.AccessList.Count > 0)
			{
				XElement accessListNode = PelnemexDocumentationXml.CreateSubNode(node, "accesslist", string.Empty);
				foreach (IAccessInfo accessInfo in datasetInfo.AccessList)
				{
					XElement accessInfoNode = ((AccessInfo)accessInfo).ToXml();
					if (accessInfoNode != null)
						accessListNode.Add(accessInfoNode);
				}
			}

			return node;
		}
	}
}
