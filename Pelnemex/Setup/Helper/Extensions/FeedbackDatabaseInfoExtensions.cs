#region using directives

using System.Xml.Linq;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the FeedbackDatabaseInfo object with Xml serialization methods
	/// </summary>
	public static class FeedbackDatabaseInfoExtensions
	{
		/// <summary>
		/// Serializes the object to an Xml node
		/// </summary>
		/// <param name="feedback">The object to serialize</param>
		/// <returns>The serialized Xml element</returns>
		public static XElement ToXml(this FeedbackDatabaseInfo feedback)
		{
			// Null for a null or empty database name. Otherwise the name is the element's own
			// text, with no children.
			return !string.IsNullOrEmpty(feedback.Database) ? PelnemexDocumentationXml.CreateElement("feedback-database", feedback.Database) : null;
		}
	}
}
