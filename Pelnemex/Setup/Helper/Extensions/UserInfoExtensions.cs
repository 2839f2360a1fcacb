/*
 * Turns a user's name and role into a "user" element, or returns null when fewer than two child
 * elements were added, so callers must handle null.
 */
using Pelnemex.Setup.Application;
using System.Linq;
using System.Xml.Linq;

namespace Pelnemex.Setup.Helper.Extensions

{
	public static class UserInfoExtensions
	{

		#region Public Methods

		public static XElement ToXml(this UserInfo userInfo)
		{
			XElement xmlNode = PelnemexDocumentationXml.CreateElement("user", string.Empty);

			PelnemexDocumentationXml.CreateSubNode(xmlNode, "name", userInfo.UserName, false);
			PelnemexDocumentationXml.CreateSubNode(xmlNode, "role", userInfo.Role, false);


			if (xmlNode.Elements().Count() > 1)
			{
				return xmlNode;
			}
			return null;
		}

		#endregion
	}
}
