/*
 * Writes a method definition as a method element for documentation output. Enum properties appear
 * as their numeric value with a name attribute, and optional strings are passed with addEmpty
 * false. Each screen list, sort field list and access list gets its own container, and the
 * MethodSortInfo and AccessInfo ToXml extensions build the sort and access entries. The element
 * order is type, menu texts, index, help key, screens, sort procedure, sort fields, access list,
 * default truncation and domain name.
 */
using System.Linq;
using System.Xml.Linq;

using Pelnemex.Setup.Application;

namespace Pelnemex.Setup.Helper.Extensions
{
	public static class MethodInfoExtensions
	{
        public static XElement ToXml(this MethodInfo methodInfo)
        {
            XElement rootNode = PelnemexDocumentationXml.CreateElement("method", string.Empty);

            XElement listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "type", ((int)methodInfo.MethodType).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", methodInfo.MethodType.ToString());

            listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "menu-texts", string.Empty);
            // The language attribute holds the text's position in TextList counting from 0, not a
            // value read from the text itself.
            int index = 0;
            foreach (var text in methodInfo.TextList)
            {
                XElement textNode = PelnemexDocumentationXml.CreateSubNode(listNode, "text", text.Text);
                PelnemexDocumentationXml.SetAttribute(textNode, "language", index.ToString());
                index++;
            }

			PelnemexDocumentationXml.CreateSubNode(rootNode, "index", methodInfo.IndexTag, addEmpty: false);
            
            PelnemexDocumentationXml.CreateSubNode(rootNode, "helpkey", methodInfo.HelpKey, addEmpty: false);

            if (methodInfo.SearchScreenList.Count > 0)
            {
                // Screen containers are built detached with CreateElement and attached only if at
                // least one child element was added, so a list whose items added nothing leaves no
                // empty search-screens element.
                listNode = PelnemexDocumentationXml.CreateElement("search-screens", string.Empty);

                foreach (string item in methodInfo.SearchScreenList)
                {
                    PelnemexDocumentationXml.CreateSubNode(listNode, "search-screen", item, addEmpty: false);
                }

                if (listNode.Elements().Count() > 0)
                {
                    rootNode.Add(listNode);
                }
            }

            if (methodInfo.ListScreenList.Count > 0)
            {
                listNode = PelnemexDocumentationXml.CreateElement("list-screens", string.Empty);

                foreach (string item in methodInfo.ListScreenList)
                {
                    PelnemexDocumentationXml.CreateSubNode(listNode, "list-screen", item, addEmpty: false);
                }

                if (listNode.Elements().Count() > 0)
                {
                    rootNode.Add(listNode);
                }
            }

            if (methodInfo.DetailScreenList.Count > 0)
            {
                listNode = PelnemexDocumentationXml.CreateElement("detail-screens", string.Empty);

                foreach (string item in methodInfo.DetailScreenList)
                {
                    PelnemexDocumentationXml.CreateSubNode(listNode, "detail-screen", item, addEmpty: false);
                }

                if (listNode.Elements().Count() > 0)
                {
                    rootNode.Add(listNode);
                }
            }

            PelnemexDocumentationXml.CreateSubNode(rootNode, "sort-procedure", methodInfo.SortAdapl, addEmpty: false);

			// Unlike the screen lists, sort-fields and accesslist are attached as soon as their
			// list is non-empty, so they stay empty when every entry's ToXml returns null.
			if (methodInfo.SortList.Count > 0)
			{
				listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "sort-fields", string.Empty);

				foreach (MethodSortInfo sortInfo in methodInfo.SortList)
				{
					XElement sortNode = sortInfo.ToXml();

					if (sortNode != null)
					{
						listNode.Add(sortNode);
					}
				}
			}

            if (methodInfo.AccessList.Count > 0)
            {
                listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "accesslist", string.Empty);

                foreach (AccessInfo accessInfo in methodInfo.AccessList)
                {
                    XElement accessNode = accessInfo.ToXml();

                    if (accessNode != null)
                    {
                        listNode.Add(accessNode);
                    }
                }
            }

            // default-truncation is written for every method, even when the optional nodes around
            // it are left out.
            listNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "default-truncation", ((int)methodInfo.Truncation).ToString());
            PelnemexDocumentationXml.SetAttribute(listNode, "name", methodInfo.Truncation.ToString());

            PelnemexDocumentationXml.CreateSubNode(rootNode, "domain-name", methodInfo.DomainName, addEmpty: false);

            return rootNode;
        }
    }
}
