/*
 * Holds an ordered list of sort fields, which serializes to a JSON property named "sort" whose
 * array holds each field's own JSON object. It rebuilds the list from such an object, and its text
 * form joins the fields' text forms.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Pelnemex.Interfaces;

namespace Pelnemex.Query
{
    public  class SortFieldList: List<ISortField>, ISortFieldList
    {
        private const string SortJName = "sort";

        public JProperty ToJSon()
        {
            JArray jSortList;

            jSortList = new JArray();

            foreach(ISortField sortField in this)
            {
                jSortList.Add(sortField.ToJSon());
            }
            return new JProperty(SortJName, jSortList);
        }

        public override string ToString()
        {
            bool first;
            StringBuilder builder;

            first = true;
            builder = new StringBuilder();

            foreach(ISortField sortField in this)
            {
                // The space is added only between items, so an empty list gives an empty string
                // and there is no trailing space.
                if (!first)
                {
                    builder.Append(' ');
                }
                builder.Append(sortField.ToString());
                first = false;
            }

            return builder.ToString();
        }

        internal static ISortFieldList FromJSon(JObject jObject)
        {
            JArray jSortList;
            SortFieldList sortFieldList;

            // If "sort" is missing or is not an array, the result is an empty list rather than an
            // error.
            jSortList = jObject[SortJName] as JArray;
            sortFieldList = new SortFieldList();

            if (jSortList != null)
            {
                // Each array element must be a JSON object; any other token makes the foreach cast
                // throw.
                foreach (JObject jSortField in jSortList)
                {
                    sortFieldList.Add(SortField.FromJSon(jSortField));
                }
            }

            return sortFieldList;
        }
    }
}
