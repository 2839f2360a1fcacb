/*
 * Writes one sort setting of a method as a method-sort-info element: the tag, whether all
 * occurrences are sorted, and the key type and sort order as numeric values with their enum names
 * in name attributes. MethodInfoExtensions.ToXml calls it for each entry of SortList.
 */
using System.Xml.Linq;

using Pelnemex.Setup.Application;

namespace Pelnemex.Setup.Helper.Extensions
{
	public static class MethodSortInfoExtensions
	{
		public static XElement ToXml(this MethodSortInfo methodSortInfo)
		{
            XElement rootNode = PelnemexDocumentationXml.CreateElement("method-sort-info", string.Empty);

            PelnemexDocumentationXml.CreateSubNode(rootNode, "tag", methodSortInfo.Tag, addEmpty: false);

            PelnemexDocumentationXml.CreateSubNode(rootNode, "sort-all-occurrences", methodSortInfo.SortAll.ToString());

            XElement listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "sort-key-type", ((int)methodSortInfo.SortKeyType).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", methodSortInfo.SortKeyType.ToString());

            listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "sort-order", ((int)methodSortInfo.MethodSortSequence).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", methodSortInfo.MethodSortSequence.ToString());

			return rootNode;
		}
	}
}
