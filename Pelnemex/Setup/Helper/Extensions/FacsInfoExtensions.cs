#region using directives

using System.Xml.Linq;
using System.Linq;

using Pelnemex.Setup.Application;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the FacsInfo object with Xml serialization methods
	/// </summary>
	public static class FacsInfoExtensions
	{
		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="facsInfo">The object to serialize</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this FacsInfo facsInfo)
		{
			// the facs entry node
			XElement node = PelnemexDocumentationXml.CreateElement("facs", string.Empty);

			PelnemexDocumentationXml.CreateSubNode(node, "name", facsInfo.Name, false);
			PelnemexDocumentationXml.CreateSubNode(node, "directory", facsInfo.Directory, false);
			PelnemexDocumentationXml.CreateSubNode(node, "dataset", facsInfo.DataSet, false);

			// Returns null unless more than one child was created, so callers have to drop a null
			// result.
			return node.Elements().Count() > 1 ? node : null;
		}
		
	}
}
