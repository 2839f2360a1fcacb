#region using directives

using System.Xml.Linq;

using Pelnemex.Setup.Application;

#endregion

namespace Pelnemex.Setup.Helper.Extensions
{
	/// <summary>
	/// Extends the FriendlyDatabaseInfoList object with Xml serialization methods
	/// </summary>
	public static class FriendlyDatabaseInfoListExtensions
	{
		/// <summary>
		/// Deserializes the object from a Xml node
		/// </summary>
		/// <param name="list">The object to extend</param>
		/// <param name="listNode">The Xml data to extract the data from</param>
		public static void FromXml(this FriendlyDatabaseInfoList list, XElement listNode)
		{
			// Every direct child element becomes one entry, whatever its name; the list is not
			// cleared first, so entries are appended.
			foreach (XElement childNode in listNode.Elements())
			{
				// A new instance per child keeps entries from sharing state.
				FriendlyDatabaseInfo friendlyDbInfo = new FriendlyDatabaseInfo();
				friendlyDbInfo.FromXml(childNode);

				list.Add(friendlyDbInfo);
			}
		}
	}
}
