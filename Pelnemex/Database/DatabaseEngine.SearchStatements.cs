/*
 * Turns a parsed search tree into SQL text for the database engine. GenerateSql sends nodes to
 * GenerateSearch(node), which recursively combines the SQL of both children into an intersection
 * join, a union or a set difference. Leaves are sent by their concrete type to the field,
 * all-records, pointer-file, profile and dataset generators. All generators share one
 * IPelnemexSqlStatement: values become named entries in its ParameterList through NextParameter,
 * and hierarchical searches add common table expressions to its CommonTableExpressions so that
 * later fragments can refer to them by name. Pointer-file searches also add their stored sort
 * fields to the instance's pointerSortFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;
using Pelnemex.AddOn;

namespace Pelnemex.Database {
    /// <summary>
    /// Generates sql from searchtree and protocol the aquired information to the database engine.
    /// </summary>
    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine, IDisposable {

        /// <summary>
        /// Selects the records stored in a pointer file's hit list, keeping only prirefs that still
        /// exist in the base table. The pointer file number is written into the SQL text rather
        /// than passed as a parameter, and a missing pointer file throws
        /// PointerFileDoesNotExistException.
        /// </summary>
        private string GeneratePointerFileSearch(IPointerFileSearchLeaf searchLeaf, IPelnemexSqlStatement pelnemexSqlStatement) {
            IPelnemexDatabaseInfo databaseInfo = searchLeaf.DatabaseInfo;
            string baseName = databaseInfo.BaseName;
            IPointerFile pointerFile = ReadPointerFile(databaseInfo, searchLeaf.Number, true, true);
            if (pointerFile == null) {
                throw new PointerFileDoesNotExistException(baseName, searchLeaf.Number);
            }
            // The SearchTree is built only to parse the stored sort statement. Its SortFields are
            // added to pointerSortFields, which this method adds to and never clears, so several
            // pointer-file leaves in one query all contribute sort fields.
            if (!string.IsNullOrWhiteSpace(pointerFile.SortStatement)) {
                // Puts the leaf's own text in front of the stored sort clause so the string parses
                // as a complete search followed by a sort.
                string sortString = string.Format("{0} {1}", searchLeaf, pointerFile.SortStatement);
                SearchTree tree = new SearchTree(searchLeaf.DatabaseInfo, sortString);
                if (tree.SortFields != null && tree.SortFields.Count > 0) {
                    foreach(ISortField sortField in tree.SortFields) {
                        pointerSortFields.Add(sortField);
                    }
                }
            }
            // For a base name "books", this names the table "books_pointerfiles2_hitlist", where
            // each row pairs a pointer file number (pfnumber) with a priref.
            string hitListTable = Name(baseName + "_pointerfiles2_hitlist");
            return string.Format("select priref from {0} where pfnumber = {1} and priref in (select priref from {2})",
                hitListTable, searchLeaf.Number, Name(baseName));
        }

        /// <summary>
        /// Ignores the saved hit list and runs the pointer file's stored selection statement again
        /// through GenerateSqlStatement, so the result reflects the current data.
        /// </summary>
        private string GenerateProfileSearch(IPointerFileSearchLeaf searchLeaf, IPelnemexSqlStatement pelnemexSqlStatement) {
            IPelnemexDatabaseInfo databaseInfo = searchLeaf.DatabaseInfo;
            IPointerFile pointerFile = ReadPointerFile(databaseInfo, searchLeaf.Number, true, true);
            if (pointerFile == null) {
                throw new PointerFileDoesNotExistException(databaseInfo.BaseName, searchLeaf.Number);
            }
            // Only pointer files marked ProfilePossible can be run again this way; any other
            // pointer file throws PointerFileCannotBeProfiledException.
            if (!pointerFile.ProfilePossible) {
                throw new PointerFileCannotBeProfiledException(pointerFile);
            }
            return string.Format("{0}", GenerateSqlStatement(databaseInfo, new SearchTree(databaseInfo, pointerFile.SelectionStatement), pelnemexSqlStatement));
        }

        /// <summary>
        /// Returns a set-operator suffix that limits a priref query by record access rights, or an
        /// empty string when the authorization type is not VisualSoft. The suffix starts with
        /// intersect or Except, so callers append it directly after a select of prirefs.
        /// </summary>
        private string GenerateAccessStatement(IPelnemexDatabaseInfo databaseInfo, string role, IPelnemexSqlStatement pelnemexSqlStatement, IEnumerable<string> groups = null) {
            if (databaseInfo.AuthorizationType == AuthorizationType.VisualSoft) {
                List<string> rolesList = new List<string>();
                // Doubles single quotes before the role is written into the SQL as a quoted
                // literal. The split below works on this escaped value.
                string roleValue = role.Replace("'", "''");
                rolesList.Add("'" + roleValue + "'");
                string[] roleParts = roleValue.Split(new[] { '\\' });
                if (roleParts.Length > 1) {
                    rolesList.Add("'" + roleParts[1] + "'");
                }
                if (groups != null) {
                    // Group names are escaped and quoted in the same way as the role, so the IN
                    // list holds the role, its short form and every group.
                    groups.ToList().ForEach(x => rolesList.Add("'" + x.Replace("'", "''") + "'"));
                }
                string roles = string.Join(",",rolesList);
                // With Full default access, the result is intersected with records where one of
                // these roles has rights above zero. Otherwise, records where one of these roles
                // has rights equal to zero are removed with Except.
                if (databaseInfo.AuthorizationDefaultAccess == AccessType.Full) {
                    return " intersect " + " (select priref from " + Name(databaseInfo.BaseName + "_record_access") + " where role in " + " (" + roles + ") and rights > 0)";
                }
                    return Except + " (select priref from " + Name(databaseInfo.BaseName + "_record_access") + " where role in " + " (" + roles + ") and rights = 0)";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a filter clause, not a complete query. The predicate argument lets a caller pass
        /// "and" instead of "where". An empty datasetName adds "priref &gt; 0" only when journaling
        /// is on, and otherwise returns an empty string. A named dataset limits prirefs to the
        /// range of the database's CurrentDatasetInfo, not to a dataset looked up by name.
        /// </summary>
        private string GenerateDatasetSearch(IPelnemexDatabaseInfo databaseInfo, string datasetName, IPelnemexSqlStatement pelnemexSqlStatement, string predicate = "where", IIndexInfo indexInfo = null) {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrEmpty(datasetName)) {
                if (databaseInfo.JournalType != JournalType.None) {
                    sb.AppendFormat(" {0} priref > 0", predicate);
                }
            } else {
                IDatasetInfo datasetInfo = databaseInfo.CurrentDatasetInfo;
                string tableName = indexInfo != null ? indexInfo.TableName : databaseInfo.BaseName;
                // At depth 1 the priref column is left unqualified. Deeper statements prefix it
                // with the Name-formatted table (the index table when indexInfo is given) and a
                // dot. For example, limits 1 and 5000 at depth 2 give " where <table>.priref >= 1
                // and <table>.priref <= 5000".
                string tableAlias = pelnemexSqlStatement.Depth == 1 ? string.Empty : string.Format("{0}.", Name(tableName));
                sb.AppendFormat(" {0} {2}priref >= {3} and {2}priref <= {4}", predicate, tableName, tableAlias,
                    datasetInfo.LowerLimit, datasetInfo.UpperLimit);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Searches the creation, modification and owner values, which are columns of the base
        /// table itself rather than index tables. The column is named after the target field, the
        /// operator comes from Sql.Compare, and the value is passed as a parameter.
        /// </summary>
        private string GenerateMetaDataSearch(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IPelnemexSqlStatement pelnemexSqlStatement) {
            return string.Format("select priref from {0} where {1} {2} {3}", Name(databaseInfo.BaseName),
                Name(searchLeaf.TargetField.FieldName), Sql.Compare(searchLeaf.Operator),
                NextParameter(searchLeaf.Value, pelnemexSqlStatement));
        }

        /// <summary>
        /// Generates the SQL of a part of a search tree: a node or a leaf.
        /// </summary>
        private string GenerateSql(IPelnemexDatabaseInfo databaseInfo, ISearchPage searchPage,
            IPelnemexSqlStatement pelnemexSqlStatement, BooleanOperator? nodeOperator = null) {
            // Nodes are checked first. A leaf must be the concrete SearchLeaf class, and any other
            // page gives an empty string, which an And node then treats as a missing operand.
            var searchNode = searchPage as ISearchNode;
            if (searchNode != null) {
                return GenerateSearch(databaseInfo, searchNode, pelnemexSqlStatement);
            }
            var searchLeaf = searchPage as SearchLeaf;
            return searchLeaf != null ? GenerateSearch(databaseInfo, searchLeaf, pelnemexSqlStatement, nodeOperator) : string.Empty;
        }

        private string GenerateSearch(IPelnemexDatabaseInfo databaseInfo, ISearchNode searchNode,
            IPelnemexSqlStatement pelnemexSqlStatement) {
            var nodeOperator = searchNode.BooleanOperator;
            // The left child gets a null operator when the node has BooleanOperator.None, while
            // the right child always gets the node's own operator. Field generators can use this
            // operator when they build sequential or enumeration searches.
            var lhs = GenerateSql(databaseInfo, searchNode.Lhs, pelnemexSqlStatement, nodeOperator == BooleanOperator.None ? null : (BooleanOperator?)nodeOperator);
            var rhs = GenerateSql(databaseInfo, searchNode.Rhs, pelnemexSqlStatement, nodeOperator);
            switch (nodeOperator) {
                case BooleanOperator.None:
                case BooleanOperator.And:
                default:
                    // And, None and any unlisted operator fall through to this branch. If either
                    // side produced no SQL, the other side is returned alone, so an empty dataset
                    // or hierarchy fragment does not empty the whole intersection.
                    if (string.IsNullOrWhiteSpace(rhs)) {
                        return lhs;
                    }
                    if (string.IsNullOrWhiteSpace(lhs)) {
                        return rhs;
                    }
                    // Intersects the two sides by joining them on priref. For example, lhs "select
                    // priref from t1" and rhs "select priref from t2" give "select a.priref from
                    // (select priref from t1) a, (select priref from t2) b where a.priref =
                    // b.priref".
                    return string.Format("select a.priref from ({0}) a, ({1}) b where a.priref = b.priref", lhs, rhs);
                case BooleanOperator.Or:
                    // SQL UNION removes duplicate prirefs. Unlike the And branch, both this branch
                    // and the one below use both sides as they are.
                    return string.Format("({0}\n union \n{1})", lhs, rhs);
                case BooleanOperator.Not:
                case BooleanOperator.Except:
                    // Not and Except both become a set difference, using the engine-specific
                    // Except keyword between the two sides.
                    return string.Format("{0}\n {1} \n{2}", lhs, Except, rhs);
            }
        }

        /// <summary>
        /// Reuses an existing parameter when the same value object is already registered. Because
        /// both operands are typed object, == compares references, so two equal strings that are
        /// separate instances get separate parameters.
        /// </summary>
        private string NextParameter(object parameter, IPelnemexSqlStatement pelnemexSqlStatement, int size = 0) {
            foreach (var parameterInfo in pelnemexSqlStatement.ParameterList) {
                if (parameterInfo.Value.Value == parameter) {
                    return parameterInfo.Key;
                }
            }
            // Names follow the current list size. With two parameters already registered, the new
            // name is Param("p3"). The name is the dictionary key, and the value and size are
            // stored together under it.
            string parameterName = Param("p" + (pelnemexSqlStatement.ParameterList.Count + 1));
            pelnemexSqlStatement.ParameterList[parameterName] = new SearchParameter() { Value = parameter, Size = size };
            return parameterName;
        }

        private string GenerateExpandSearch(IPelnemexDatabaseInfo databaseInfo, ICommonTableExpression baseSet, IPelnemexSqlStatement pelnemexSqlStatement) {
            // The recursive CTE from RelatedLinkRecords starts at baseSet and follows the
            // parent-reference link index, so the result holds the base records plus every record
            // reached through that link.
            return string.Format("select priref from {0}", RelatedLinkRecords(databaseInfo, baseSet, databaseInfo.ParentReference, pelnemexSqlStatement));
        }

        /// <summary>
        /// Finds top terms: it collects baseSet together with everything reached through the
        /// child-reference index, then keeps only the records that have no entry in the
        /// parent-reference index. Both tags must be indexed, or TagNotIndexedException is thrown.
        /// </summary>
        private string GenerateTopTermSearch(IPelnemexDatabaseInfo databaseInfo, ICommonTableExpression baseSet, IPelnemexSqlStatement pelnemexSqlStatement) {
            IIndexInfo baseIndex = databaseInfo.FindIndexByIndexTag(databaseInfo.ParentReference);
            if (baseIndex == null) {
                throw new TagNotIndexedException(databaseInfo.ParentReference, databaseInfo);
            }
            IIndexInfo hierarchyIndex = databaseInfo.FindIndexByIndexTag(databaseInfo.ChildReference);
            if (hierarchyIndex == null) {
                throw new TagNotIndexedException(databaseInfo.ChildReference, databaseInfo);
            }
            // The CTE is added empty and its Sql is filled in afterwards, because the text must
            // contain the CTE's own name to recurse. The first part takes index rows whose term is
            // in baseSet, and the union all part adds rows whose term is a priref already in the
            // set.
            ICommonTableExpression hierarchySet = pelnemexSqlStatement.CommonTableExpressions.Add();
            hierarchySet.Sql = string.Format("select priref from {0} where {0}.term in (select priref from {1}) " +
                                             "union all " +
                                             "select {0}.priref from {0} join {2} on {0}.term = {2}.priref ",
                Name(hierarchyIndex.TableName), baseSet, hierarchySet);
            ICommonTableExpression selectionSet = pelnemexSqlStatement.CommonTableExpressions.Add(string.Format("select priref from {0} union select priref from {1}", baseSet, hierarchySet));
            // A priref absent from the parent-reference index table has no broader record, which
            // is what makes it a top term.
            return string.Format("select priref from {0} where priref not in (select priref from {1})", selectionSet, Name(baseIndex.TableName));
        }

        /// <summary>
        /// Tries the leaf types in a fixed order: field leaves, then all-records, pointer-file,
        /// profile and dataset leaves. Only field searches receive nodeOperator, and any other leaf
        /// type throws UnImplementedSearchLeafException.
        /// </summary>
        private string GenerateSearch(IPelnemexDatabaseInfo databaseInfo, SearchLeaf searchLeaf,
            IPelnemexSqlStatement pelnemexSqlStatement, BooleanOperator? nodeOperator = null) {
            var searchOnFieldLeaf = searchLeaf as SearchOnFieldLeaf;
            if (searchOnFieldLeaf != null) {
                return GenerateFieldSearch(databaseInfo, searchOnFieldLeaf, pelnemexSqlStatement, nodeOperator);
            }
            if (searchLeaf is SearchAllLeaf) {
                SearchAllLeaf searchAllLeaf = (SearchAllLeaf)searchLeaf;
                return GenerateAllSearch(searchAllLeaf.DatabaseInfo);
            }
            if (searchLeaf is PointerFileSearchLeaf) {
                PointerFileSearchLeaf pointerFileSearchLeaf = (PointerFileSearchLeaf)searchLeaf;
                return GeneratePointerFileSearch(pointerFileSearchLeaf, pelnemexSqlStatement);
            }
            if (searchLeaf is ProfileSearchLeaf) {
                ProfileSearchLeaf profileSearchLeaf = (ProfileSearchLeaf)searchLeaf;
                // ProfileSearchLeaf goes to GenerateProfileSearch, which takes an
                // IPointerFileSearchLeaf. That method reads the same pointer file but runs its
                // selection statement again instead of using the hit list.
                return GenerateProfileSearch(profileSearchLeaf, pelnemexSqlStatement);
            }
            if (searchLeaf is DatasetSearchLeaf) {
                DatasetSearchLeaf datasetSearchLeaf = (DatasetSearchLeaf)searchLeaf;
                return GenerateDatasetSearch(databaseInfo, datasetSearchLeaf, pelnemexSqlStatement);
            }
            throw new UnImplementedSearchLeafException((ISearchOnFieldLeaf)searchLeaf);
        }

        /// <summary>
        /// Matches records in any of the leaf's datasets by joining one priref range test per
        /// dataset with "or". For two datasets covering 1–1000 and 5001–6000, the result is "select
        /// priref from &lt;base&gt; where (priref between 1 and 1000) or (priref between 5001 and
        /// 6000)".
        /// </summary>
        private string GenerateDatasetSearch(IPelnemexDatabaseInfo databaseInfo,DatasetSearchLeaf searchLeaf, IPelnemexSqlStatement pelnemexSqlStatement) {
            string baseName = databaseInfo.BaseName;
            var sb = new StringBuilder();
            sb.Append(string.Format("select priref from {0} where ", Name(baseName)));
            bool first = true;
            foreach (IDatasetInfo datasetInfo in searchLeaf.DatasetList)
            {
                if (!first) {
                    sb.Append(" or ");
                } else {
                    first = false;
                }
                sb.Append(string.Format("(priref between {0} and {1})", datasetInfo.LowerLimit, datasetInfo.UpperLimit));
            }
            return sb.ToString();
        }

        private string GenerateFieldSearch(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf,
            IPelnemexSqlStatement pelnemexSqlStatement, BooleanOperator? nodeOperator = null) {
            // When the field has FieldInfo, the checks run in this order: priref, linked field,
            // merged field redirected to its link field, thesaurus search, enumeration, then
            // sequential or indexed search. The first case that applies decides the SQL. Without
            // FieldInfo, only priref and the metadata fields are handled.
            ISearchField searchField = searchLeaf.TargetField;
            IFieldInfo fieldInfo = searchField.FieldInfo;
            if (fieldInfo != null) {
                // Search on specific fields
                if (searchField.FieldName == "priref") {
                    return GeneratePrirefSearch(databaseInfo, searchLeaf);
                }
                if (searchLeaf.LinkedSearchPage == null) {
                    // No linked part in search
                    if (fieldInfo.IsLinked && !string.IsNullOrEmpty(fieldInfo.LinkRefTag)) {
                        return GenerateLinkedSearchStatement(searchLeaf, fieldInfo, pelnemexSqlStatement, nodeOperator);
                    }
                    if (fieldInfo.IsMergedField && fieldInfo.MergedIndex != null) {
                        // Search could be redirected to linkfield
                        IFieldInfo linkFieldInfo = fieldInfo.LinkFieldInfo;
                        if (linkFieldInfo != null && !string.IsNullOrEmpty(linkFieldInfo.LinkRefTag)) {
                            // Searches through the merged field's link field, passing the merged
                            // index's first tag so the linked search uses that index tag.
                            return GenerateLinkedSearchStatement(searchLeaf, linkFieldInfo, pelnemexSqlStatement, nodeOperator, fieldInfo.MergedIndex.FirstIndexTag);
                        }
                    }
                    // Thesaurus operators need the internal-link relation tables. A field that
                    // does not allow narrower searches throws FieldNotLinkedException with the
                    // requested operator.
                    if (searchLeaf.IsThesaurusSearch) {
                        // No thesaurus search possible on de database
                        if (fieldInfo.NarrowerSearchPossible) {
                            // Can use merged indexes
                            return GenerateInternalLinkSearchStatement(databaseInfo, searchLeaf, fieldInfo, pelnemexSqlStatement);
                        }
                        throw new FieldNotLinkedException(fieldInfo, searchLeaf.Operator);
                    }
                    // Enumeration with text rules needs to be translated
                    if (fieldInfo.IsEnumeration) {
                        return GenerateEnumerationSearch(databaseInfo, searchLeaf, fieldInfo, pelnemexSqlStatement, nodeOperator);
                    }
                    // Standard field
                    IIndexInfo indexInfo = fieldInfo.PreferredIndex;
                    // A field without a preferred index is searched sequentially, and the node
                    // operator is passed on to that search.
                    if (indexInfo == null) {
                        return GenerateSequentialSearchStatement(databaseInfo, fieldInfo, nodeOperator);
                    }
                    return GenerateIndexedSearch(databaseInfo, searchLeaf, indexInfo, pelnemexSqlStatement);
                }
                // Recursive search on linked record
                IIndexInfo linkIndexInfo = fieldInfo.PreferredIndex;
                // A search nested inside a linked field uses the field's preferred index, and
                // falls back to the index for its LinkRefTag. FieldNotIndexedException is thrown
                // when neither index exists.
                if (linkIndexInfo == null) {
                    linkIndexInfo = databaseInfo.FindIndex(fieldInfo.LinkRefTag);
                }
                if (linkIndexInfo == null) {
                    throw new FieldNotIndexedException(fieldInfo.LinkRefTag, databaseInfo.BaseName);
                }
                string tableName = Name(linkIndexInfo.TableName);
                // When the index's first tag is "%0", the nested results are matched against the
                // index's priref column; otherwise they are matched against its term column.
                string fieldName = linkIndexInfo.FirstIndexTag.Equals("%0") ? "priref" : TermParameter;
                // Distinct is needed because one record can have several rows in the link index
                // table. The nested page is generated with the same statement object, so its
                // parameters and CTEs are shared with the outer query.
                return string.Format("select distinct {0}.priref from {1} where {2}.{3} in ({4})", tableName, tableName, tableName, fieldName, GenerateSql(databaseInfo, searchLeaf.LinkedSearchPage, pelnemexSqlStatement));
            }
            switch (searchField.FieldName) {
                case "priref":
                    return GeneratePrirefSearch(databaseInfo, searchLeaf);
                case CreationParameter:
                case ModificationParameter:
                case OwnerParameter:
                    return GenerateMetaDataSearch(databaseInfo, searchLeaf, pelnemexSqlStatement);
                default:
                    throw new UnImplementedSearchLeafException(searchLeaf);
            }
        }

        /// <summary>
        /// Translates the search value into the stored neutral values of an enumeration, then
        /// searches the index for those values. A field without a preferred index goes to the
        /// sequential search instead.
        /// </summary>
        private string GenerateEnumerationSearch(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo,
            IPelnemexSqlStatement pelnemexSqlStatement, BooleanOperator? nodeOperator = null) {
            IIndexInfo indexInfo = fieldInfo.PreferredIndex;
            if (indexInfo == null) {
                return GenerateSequentialSearchStatement(databaseInfo, fieldInfo, nodeOperator);
            }
            List<string> terms = new List<string>();
            string searchValue = searchLeaf.Value.ToString();
            foreach (IEnumerationValueInfo enumerationValueInfo in fieldInfo.EnumerationValueList)
            {
                AddTerm(terms, enumerationValueInfo.NeutralValue, searchLeaf.Operator, searchValue,
                    enumerationValueInfo.NeutralValue);
                int languageIndex;
                // Translated texts are compared only when the target field's Language parses as an
                // integer, which is then used as the index into each value's TextList.
                if (!string.IsNullOrWhiteSpace(searchLeaf.TargetField.Language) && int.TryParse(
                    searchLeaf.TargetField.Language, out languageIndex)) {
                    // Compares against the translated text but still adds the neutral value. For
                    // example, if the language-0 text of neutral value "M" matches the search
                    // value, "M" is added to the terms.
                    AddTerm(terms, enumerationValueInfo.TextList[languageIndex].Text, searchLeaf.Operator,
                        searchValue, enumerationValueInfo.NeutralValue);
                } 
            }
            if (terms.Count > 0) {
                string searchField = Column(indexInfo.TableName, TermParameter);
                StringBuilder stringBuilder = new StringBuilder();
                // Each term becomes one equality test against the index term column, joined with
                // "or". Every term gets its own parameter from NextParameter.
                stringBuilder.AppendFormat("select distinct priref from {0} where {1} = {2}", Name(indexInfo.TableName), searchField, NextParameter(terms[0],pelnemexSqlStatement));
                for (int i = 1; i < terms.Count; i++) {
                    stringBuilder.Append(string.Format(" or {0} = {1}",searchField, NextParameter(terms[i], pelnemexSqlStatement)));
                }
                // AddTerm collects the values that do match for NotEquals, so the result is
                // inverted here by removing them from all base-table records with Except.
                if (searchLeaf.Operator == SearchOperator.NotEquals) {
                    return string.Format("select priref from {0} {1} ({2})", Name(databaseInfo.BaseName), Except, stringBuilder);
                }
                return stringBuilder.ToString();
            }
            // When no enumeration value matches, this query returns no rows but still has valid
            // shape, so it can be combined with the other fragments of a node.
            return string.Format("select priref from  {0} where 0=1", Name(indexInfo.TableName));
        }

        /// <summary>
        /// Adds insertTerm to terms when searchTerm satisfies the operator against matchTerm. A
        /// term already in the list is skipped. Equals and NotEquals both use the string Match
        /// extension, called on the enumeration text with the user's value as argument, and every
        /// other operator adds nothing.
        /// </summary>
        private void AddTerm(List<string> terms, string searchTerm, SearchOperator searchOperator, string matchTerm,
            string insertTerm) {
            if (terms.Contains(insertTerm)) {
                return;
            }
            switch (searchOperator) {
                case SearchOperator.Smaller:
                case SearchOperator.To:
                case SearchOperator.From:
                case SearchOperator.Greater:
                    if (Compare(searchTerm, searchOperator, matchTerm)) {
                        terms.Add(insertTerm);
                    }
                    break;
                case SearchOperator.NotEquals:
                case SearchOperator.Equals:
                    if (searchTerm.Match(matchTerm)) {
                        terms.Add(insertTerm);
                    }
                    break;
                default:
                    break;
            }
        }

        private bool Compare(string searchTerm, SearchOperator searchOperator, string matchTerm) {
            // Compares case-insensitively in the invariant culture, with the enumeration text
            // first. For text "F" and search value "m" the result is negative, so To and Smaller
            // are true and From and Greater are false.
            int compareResult = string.Compare(searchTerm, matchTerm, StringComparison.InvariantCultureIgnoreCase);
            bool result = false;
            switch (searchOperator) {
                case SearchOperator.To:
                    result = (compareResult <= 0);
                    break;
                case SearchOperator.Smaller:
                    result = (compareResult < 0);
                    break;
                case SearchOperator.Greater:
                    result = (compareResult >  0);
                    break;
                case SearchOperator.From:
                    result = (compareResult >= 0);
                    break;
            }
            // Operators other than the four range operators return false.
            return result;
        }

        /// <summary>
        /// Sends a thesaurus operator to its internal-link generator, after checking that the
        /// database keeps internal links on linkref; otherwise InternalLinkNeedsLinkRefException is
        /// thrown. The search value passes through TruncateValue first. Operators not listed in the
        /// switch leave the result null.
        /// </summary>
        private string GenerateInternalLinkSearchStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IPelnemexSqlStatement pelnemexSqlStatement) {
            string searchStatement = null; ;
            IIndexInfo indexInfo = databaseInfo.FindIndex(fieldInfo.Tag);
            if (!databaseInfo.InternalLinksOnLinkref) {
                throw new InternalLinkNeedsLinkRefException(databaseInfo.BaseName, indexInfo.TableName);
            }
            string searchTermParameter = TruncateValue(searchLeaf.Value);

            switch (searchLeaf.Operator) {
                case SearchOperator.Generic:
                    searchStatement = GenerateInternalLinkGenericStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo,
                        searchTermParameter, pelnemexSqlStatement);
                    break;
                case SearchOperator.Narrower:
                    searchStatement = GenerateInternalLinkNarrowerStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo,
                        searchTermParameter, pelnemexSqlStatement);
                    break;
                case SearchOperator.Broader:
                    searchStatement = GenerateInternalLinkBroaderStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo,
                        searchTermParameter, pelnemexSqlStatement);
                    break;
                case SearchOperator.Equivalent:
                    searchStatement = GenerateInternalLinkEquivalentStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo,
                        searchTermParameter, pelnemexSqlStatement);
                    break;
                case SearchOperator.RelatedTerm:
                    searchStatement = GenerateInternalLinkRelatedStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo,
                        searchTermParameter, pelnemexSqlStatement);
                    break;
                case SearchOperator.NarrowerAll:
                    searchStatement = GenerateInternalLinkHierarchicalStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo,
                        searchTermParameter, pelnemexSqlStatement);
                    break;
            }
            return searchStatement;
        }

        private string GenerateInternalLinkHierarchicalStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchTermParameter, IPelnemexSqlStatement pelnemexSqlStatement) {
            // The search value is a path of terms separated by slashes. Without a trailing slash
            // the search also includes every level below the last term, and with one it stops at
            // that term.
            bool allLevels = !searchLeaf.SearchValue.EndsWith("/");
            string[] followingTerms = searchLeaf.SearchValue.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            // BroaderTag's relation is used here as the step from each term down to the one after
            // it in the path.
            string narrowerTag = databaseInfo.BroaderTag(fieldInfo.Tag);
            if (followingTerms.Length > 1) {
                string narrowerTable = RelationTable(databaseInfo, narrowerTag);
                ICommonTableExpression tableExpression = pelnemexSqlStatement.CommonTableExpressions.Add(
                    GenerateTextSearch(searchLeaf, indexInfo, pelnemexSqlStatement, followingTerms[0]));
                ICommonTableExpression retval = pelnemexSqlStatement.CommonTableExpressions.Add(
                    GenerateTextSearch(searchLeaf, indexInfo, pelnemexSqlStatement, followingTerms[1]));
                // Keeps the records that match the second term and whose relation row points at a
                // record matching the first term.
                retval = pelnemexSqlStatement.CommonTableExpressions.Add(
                    string.Format("select priref from {0} where priref in (select * from {1}) and term in (select * from {2})",
                        narrowerTable, retval.Name, tableExpression.Name));
                // Each further term narrows the chain in the same way. For "animals/mammals/cats",
                // records matching "cats" are kept only if they point at a result of the
                // "animals/mammals" step.
                for (int i = 2; i < followingTerms.Length; i++) {
                    ICommonTableExpression termExpression = pelnemexSqlStatement.CommonTableExpressions.Add(
                        GenerateTextSearch(searchLeaf, indexInfo, pelnemexSqlStatement, followingTerms[i]));
                    retval = pelnemexSqlStatement.CommonTableExpressions.Add(
                        string.Format("select priref from {0} where priref in (select * from {1}) and term in (select * from {2})",
                            narrowerTable, termExpression.Name, retval.Name));
                }
                if (allLevels) {
                    // The hierarchy set is built from the chain's final CTE over the same relation
                    // tag, and PrirefUnion combines the two, so the matched records stay in the
                    // result together with everything the hierarchy set adds.
                    ICommonTableExpression narrowerExpression = this.HierarchySet(retval, databaseInfo, narrowerTag, pelnemexSqlStatement.CommonTableExpressions);
                    retval = pelnemexSqlStatement.CommonTableExpressions.Add(this.PrirefUnion(retval.Name, narrowerExpression.Name));
                }
                return string.Format("select priref from {0}", retval.Name);
            }
            if (followingTerms.Length == 1) {
                string searchStatement;
                // With one term and a trailing slash, this is a plain text search for the leaf.
                // Without the slash, the term is truncated and searched through the generic
                // internal-link statement.
                if (!allLevels) {
                    searchStatement = GenerateTextSearch(searchLeaf, indexInfo, pelnemexSqlStatement);
                } else {
                    string searchTerm = TruncateValue(followingTerms[0]);
                    searchStatement = GenerateInternalLinkGenericStatement(databaseInfo, searchLeaf, fieldInfo, indexInfo, searchTerm, pelnemexSqlStatement);
                }
                return searchStatement;
            }
            // A path with no terms, such as "/", gives an empty string, which an And node then
            // ignores.
            return string.Empty;
        }

        /// <summary>
        /// Runs the hierarchical path search in the linked database on the field named by
        /// LinkIndexTag, and stores the result as a CTE. It then selects local records whose
        /// preferred-index term column holds one of those linked prirefs.
        /// </summary>
        private string GenerateHierarchicalStatement(ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, 
            IPelnemexDatabaseInfo linkedDatabaseInfo, IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement) {
            IFieldInfo linkedFieldInfo = linkedDatabaseInfo.FindFieldByTagOrName(fieldInfo.LinkIndexTag);
            string linkedSearchStatement = GenerateInternalLinkHierarchicalStatement(linkedDatabaseInfo, searchLeaf, linkedFieldInfo, linkedFieldInfo.PreferredIndex, null, pelnemexSqlStatement);
            ICommonTableExpression cte = pelnemexSqlStatement.CommonTableExpressions.Add(linkedSearchStatement);
            return SelectPrirefsFromSet(fieldInfo.PreferredIndex.TableName, cte.Name, TermParameter);
        }

        /// <summary>
        /// Builds a recursive CTE that starts with the base-table records in prirefCte and adds
        /// link-index rows whose term is a priref already in the set. The CTE is added empty first
        /// so its Sql can refer to its own name.
        /// </summary>
        private ICommonTableExpression RelatedLinkRecords(IPelnemexDatabaseInfo databaseInfo, ICommonTableExpression prirefCte, string linkTag,
            IPelnemexSqlStatement pelnemexSqlStatement) {
            IIndexInfo linkIndexInfo = databaseInfo.FindIndexByIndexTag(linkTag);
            if (linkIndexInfo == null) {
                throw new TagNotIndexedException(linkTag, databaseInfo);
            }
            ICommonTableExpression commonTableExpression = pelnemexSqlStatement.CommonTableExpressions.Add();
            // Union all keeps duplicate rows, so a record reached through several links appears
            // once for each path.
            commonTableExpression.Sql = string.Format(
                "select priref from {0} p where priref in (select priref from {1}) union all select p.priref from {2} p join {3} on p.term = {4}.priref",
                Name(databaseInfo.BaseName), prirefCte, Name(linkIndexInfo.TableName), commonTableExpression, commonTableExpression);
            return commonTableExpression;
        }

        private string GenerateInternalLinkEquivalentStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IIndexInfo indexInfo,
            string searchTermParameter, IPelnemexSqlStatement pelnemexSqlStatement) {
            // Main statement has to match a term in the index, then we can fetch the term of the links
            // which points to this term
            ICommonTableExpression baseSet = LinkedSearchBaseSet(searchLeaf, indexInfo, searchTermParameter, pelnemexSqlStatement);
            // The returned PrirefUnion includes both the directly matched records and the records
            // found through the equivalence relation.
            string equivalentTag = databaseInfo.EquivalentTag(fieldInfo.Tag);
            string equivalentTable = RelationTable(databaseInfo, equivalentTag);
            ICommonTableExpression retval = pelnemexSqlStatement.CommonTableExpressions.Add(SelectPrirefsFromSet(equivalentTable, baseSet.Name, TermParameter));
            return PrirefUnion(baseSet.Name, retval.Name);
        }

        private string GenerateInternalLinkRelatedStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IIndexInfo indexInfo,
            string searchTermParameter, IPelnemexSqlStatement pelnemexSqlStatement) {
            // Main statement has to match a term in the index, then we can fetch the terms linked to this term
            ICommonTableExpression baseSet = LinkedSearchBaseSet(searchLeaf, indexInfo, searchTermParameter, pelnemexSqlStatement);
            // Follows the same pattern as the equivalent search, but uses the related-term
            // relation table from RelatedTag.
            string relatedTag = databaseInfo.RelatedTag(fieldInfo.Tag);
            string relatedTable = RelationTable(databaseInfo, relatedTag);
            ICommonTableExpression retval = pelnemexSqlStatement.CommonTableExpressions.Add(SelectPrirefsFromSet(relatedTable, baseSet.Name, TermParameter));
            return PrirefUnion(baseSet.Name, retval.Name);
        }

        private string GenerateInternalLinkNarrowerStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IIndexInfo indexInfo,
           string searchTermParameter, IPelnemexSqlStatement pelnemexSqlStatement) {
            // The relation from BroaderTag drives the narrower search, and the mirror-image method
            // below uses NarrowerTag for broader. Only the hierarchy set's Sql is returned, while
            // the CTE itself stays registered in the statement.
            string narrowerTag = databaseInfo.BroaderTag(fieldInfo.Tag);
            ICommonTableExpression baseSet = LinkedSearchBaseSet(searchLeaf, indexInfo, searchTermParameter, pelnemexSqlStatement);
            return HierarchySet(baseSet, databaseInfo, narrowerTag, pelnemexSqlStatement.CommonTableExpressions).Sql;
        }

        private string GenerateInternalLinkBroaderStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IIndexInfo indexInfo,
            string searchTermParameter, IPelnemexSqlStatement pelnemexSqlStatement) {
            // Walks the hierarchy from the matched base set in the opposite direction to the
            // narrower search, using the relation from NarrowerTag.
            string broaderTag = databaseInfo.NarrowerTag(fieldInfo.Tag);
            ICommonTableExpression baseSet = LinkedSearchBaseSet(searchLeaf, indexInfo, searchTermParameter, pelnemexSqlStatement);
            return HierarchySet(baseSet, databaseInfo, broaderTag, pelnemexSqlStatement.CommonTableExpressions).Sql;
        }
    }
}
