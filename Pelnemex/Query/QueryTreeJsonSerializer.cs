/*
 * Converts a SearchTree to and from a compact JSON form built with Newtonsoft's JObject model.
 * ToJson writes the root page as a single "node" or "leaf" property, recursing through each node's
 * lhs and rhs, then appends an optional "sort" array. FromJson reverses this: it reads the
 * object's first property as the page and rebuilds the sort fields. Enum values travel as their
 * names, written with ToString and read back with Enum.Parse. Both directions share the
 * property-name constants below, so the JSON shape is set in one place.
 */
using System; 
using Newtonsoft.Json; 
using Newtonsoft.Json.Linq; 
using Pelnemex.Constants; 
using Pelnemex.Interfaces; 

using Pelnemex.Setup.Database;

namespace Pelnemex.Query
{
    public static class QueryTreeJsonSerializer
    {
        #region Local constants to avoid typos

        /// <summary>
        /// Changing any of these names breaks reading JSON that was written with the old name.
        /// </summary>
        private const string AllJName = "all";
        private const string FieldJName = "field";
        private const string FieldNameJName = "name";
        private const string LanguageJName = "language";
        private const string LeafJName = "leaf";
        private const string LhsJName = "lhs";
        private const string NodeJName = "node";
        private const string OperatorJName = "operator";
        private const string PointerJname = "pointer";
        private const string ProfileJName = "profile";
        private const string RhsJName = "rhs";
        private const string SearchValueJName = "value";
        private const string SequenceJName = "sequence";
        private const string SortJName = "sort";

        #endregion

        /// <summary>
        /// The page property is added before "sort", and FromJson relies on this because it reads
        /// the first property as the page.
        /// </summary>
        public static String ToJson(this SearchTree searchTree, Boolean indent = false)
        {
            var searchTreeObject = new JObject();

            searchTreeObject.Add(PageToJson(searchTree.Root));
            SortFieldsToJson(searchTree, searchTreeObject);

            return searchTreeObject.ToString(indent ? Formatting.Indented : Formatting.None);
        }


        private static void SortFieldsToJson(SearchTree searchTree, JObject searchTreeObject)
        {
            // With no sort fields the "sort" property is left out, and SortFieldsFromJson then
            // yields an empty list.
            if (searchTree.SortFields.Count > 0)
            {
                var sortFieldsArray = new JArray();
                searchTreeObject.Add(new JProperty(SortJName, sortFieldsArray));
                foreach (ISortField sortField in searchTree.SortFields)
                {
                    sortFieldsArray.Add(SortFieldToJson(sortField));
                }
            }
        }


        /// <summary>
        /// Each entry is {"field": name, "sequence": enum name}. "language" is added only when
        /// non-blank, so null and blank languages produce the same JSON.
        /// </summary>
        private static JObject SortFieldToJson(ISortField sortField)
        {
            var jObject =  new JObject
            {
                { FieldJName, sortField.FieldInfo.Name },
                { SequenceJName, sortField.SortSequence.ToString() },
            };

            if (! String.IsNullOrWhiteSpace(sortField.Language))
            {
                jObject.Add(new JProperty(LanguageJName,sortField.Language));
            }
            return jObject;
        }


        /// <summary>
        /// Recursive. A node becomes {"node": {"lhs": {...}, "operator": ..., "rhs": {...}}}, and
        /// each side is wrapped in its own object so it has the same single-property shape as the
        /// root.
        /// </summary>
        private static JProperty PageToJson(ISearchPage nodeOrPage)
        {
            var leaf = nodeOrPage as SearchLeaf;
            if (leaf != null)
            {
                JObject searchLeafObject = new JObject();
                // The keyword alone decides which properties are written, and a keyword not listed
                // here yields an empty leaf object.
                switch (leaf.KeyWord)
                {
                    // The field is a nested object with "name", plus "language" only when it is
                    // non-blank.
                    case SearchKeyWord.Elvis:
                        JObject fieldObject = new JObject { { FieldNameJName, leaf.TargetField.FieldName } };
                        if (!String.IsNullOrWhiteSpace(leaf.TargetField.Language))
                        {
                            fieldObject.Add(new JProperty(LanguageJName, leaf.TargetField.Language));
                        }
                        JProperty fieldJProperty = new JProperty(FieldJName, fieldObject);
                        searchLeafObject.Add(fieldJProperty);
                        searchLeafObject.Add(new JProperty(OperatorJName, leaf.Operator.ToString()));
                        searchLeafObject.Add(new JProperty(SearchValueJName, leaf.SearchValue));
                        break;
                    // The literal operator "all" marks this leaf, and PageFromJson checks for it
                    // before parsing any SearchOperator.
                    case SearchKeyWord.All:
                        searchLeafObject.Add(new JProperty(OperatorJName, AllJName));
                        break;
                    case SearchKeyWord.Pointer:
                        searchLeafObject.Add(new JProperty(PointerJname, leaf.Value));
                        break;
                    case SearchKeyWord.Profile:
                        searchLeafObject.Add(new JProperty(ProfileJName, leaf.Value));
                        break;
                }
                return new JProperty(LeafJName, searchLeafObject);
            }

            var searchNode = nodeOrPage as SearchNode;
            if (searchNode != null)
            {
                return new JProperty(
                    NodeJName,
                    new JObject
                    {
                        { LhsJName, new JObject(PageToJson(searchNode.Lhs)) },
                        { OperatorJName, searchNode.BooleanOperator.ToString() },
                        { RhsJName, new JObject(PageToJson(searchNode.Rhs)) },
                    }
                );
            }

            // Any page that is neither a SearchLeaf nor a SearchNode gives null.
            return null;
        }

        public static SearchTree FromJson(String json)
        {
            // JToken.Root of the parsed top-level object is that object, so PageFromJson gets the
            // whole document and takes its first property.
            var searchTreeObject = JsonConvert.DeserializeObject(json) as JObject;
            var searchTree = new SearchTree { Root = PageFromJson(searchTreeObject.Root as JObject) };
            SortFieldsFromJson(searchTree, searchTreeObject);
            return searchTree;

        }

        private static void SortFieldsFromJson(SearchTree searchTree, JObject searchTreeObject)
        {
            // Clearing first makes the list hold exactly the entries of the "sort" array, in array
            // order.
            searchTree.SortFields.Clear();
            var sortFieldsArray = searchTreeObject[SortJName] as JArray;
            if (sortFieldsArray != null)
            {
                foreach (var sortField in sortFieldsArray)
                {
                    searchTree.SortFields.Add(SortFieldFromJson(sortField as JObject));
                }
            }
        }


        private static SortField SortFieldFromJson(JObject sortFieldObject)
        {
            var fieldInfo = new FieldInfo { Name = (String) sortFieldObject[FieldJName] };
            // Enum.Parse reads the name that ToString wrote and throws if it is unknown or
            // missing. A missing "language" casts to null.
            var sortSequence = (SortSequence) Enum.Parse(typeof(SortSequence), (String) sortFieldObject[SequenceJName]);
            String language = (String) sortFieldObject[LanguageJName];
 
            return new SortField(fieldInfo, null, sortSequence, language);
        }


        /// <summary>
        /// Expects an object whose first property is "node" or "leaf", and any other name throws.
        /// For example, {"leaf":{"pointer":"p1"}} returns a Pointer leaf with Value "p1".
        /// </summary>
        public static SearchPage PageFromJson(JObject jObject)
        {
            var nodeOrLeaf = jObject.First as JProperty;
            var nodeOrLeafObject = nodeOrLeaf.First as JObject;

            switch (nodeOrLeaf.Name)
            {
                case NodeJName:
                    // The constructor receives the parsed rhs page, the operator, then the parsed
                    // lhs page, each built by recursion.
                    return new SearchNode(PageFromJson(nodeOrLeafObject[RhsJName] as JObject),
                        (BooleanOperator) Enum.Parse(typeof(BooleanOperator),(String) nodeOrLeafObject[OperatorJName]),
                        PageFromJson(nodeOrLeafObject[LhsJName] as JObject)
                        );
                case LeafJName:
                    String pointer = (String) nodeOrLeafObject[PointerJname];
                    if (pointer != null)
                    {
                        return new SearchLeaf { KeyWord = SearchKeyWord.Pointer, Value = pointer };
                    }
                    // A leaf without "pointer" leaves the switch. Nodes return and unknown names
                    // throw, so only such leaves reach the checks below: profile first, then
                    // "all", then a field comparison.
                    break;
                default:
                    throw new Exception(String.Format("Unsupported node type: {0}", nodeOrLeaf.Name ));
            }

            String profile = (String) nodeOrLeafObject[ProfileJName];
            if (profile != null)
            {
                return new SearchLeaf { KeyWord = SearchKeyWord.Profile, Value = profile };
            }

            // "all" is matched before Enum.Parse is tried, because it is not a SearchOperator
            // name.
            String operatorString = (String) nodeOrLeafObject[OperatorJName];
            if (operatorString == AllJName)
            {
                return new SearchLeaf { KeyWord = SearchKeyWord.All, Operator = SearchOperator.None };
            }

            // Any leaf that matches none of the earlier checks is read as an Elvis comparison.
            // Enum.Parse throws if "operator" is missing or not a SearchOperator name, and the
            // "value" property fills Value.
            var fieldInfo = nodeOrLeafObject[FieldJName];

            return new SearchLeaf
            {
                KeyWord = SearchKeyWord.Elvis,
                TargetField = new SearchField(null, (String) fieldInfo[FieldNameJName], (String) fieldInfo[LanguageJName]),
                Operator = (SearchOperator)Enum.Parse(typeof(SearchOperator), operatorString),
                Value = (String) nodeOrLeafObject[SearchValueJName]
            };
        }
    }
}
