/*
 * Runs searches against a record database and pages through the resulting record numbers. A search
 * comes from a direct SQL statement (ExecuteSqlDirect), a parsed search statement (the second
 * constructor) or one value spread over several fields (Query). Each search fills PrirefList,
 * Hits, FacetList and ResponseTime through the database engine. The temporary hit list it uses
 * exists only for the length of that search. GetResultRecordList and ReadOaiResultSet then read
 * one page of records into a record list and set StartFrom, Limit and HitsOnDisplay.
 * GetResultRecordList reads PrirefList.Count, so a search must have filled PrirefList first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;
using Pelnemex.Record;
using Pelnemex.Xml;
using System.Data.SqlClient;
using Telrarex.Normalization;

namespace Pelnemex.Database
{
    public class Search : ISearch
    {
        #region constructur, SelectAll()
        /// <summary>
        /// The first constructor does not check this for null, so it can be null; DbName and DsName
        /// allow for that.
        /// </summary>
        private readonly IPelnemexDatabaseInfo databaseInfo;
        private readonly IDatabaseEngine databaseEngine;

        /// <summary>
        /// Stays null after the first constructor and ExecuteSqlDirect. This is why the record-list
        /// methods check it before reading the sort and search text.
        /// </summary>
        private SearchTree searchTree;
        /// <summary>
        /// Only stores the engine and database info and runs no search. ExecuteSqlDirect is the
        /// matching way to fill PrirefList after this constructor.
        /// </summary>
        public Search(IDatabaseEngine databaseEngine, IPelnemexDatabaseInfo databaseInfo)
        {
            //init
            if (databaseEngine == null)
            {
                throw new DatabaseEngineNullException("Search");
            }
            this.databaseEngine = databaseEngine;
            this.databaseInfo = databaseInfo;
        }

        /// <summary>
        /// Executes a direct sql statement and retreives all prirefs
        /// </summary>
        /// <param name="sqlStatement">A valid sql statement</param>
        public void ExecuteSqlDirect(string sqlStatement)
        {
            // The statement is passed to the engine exactly as given, without building a search
            // tree.
            var pelnemexSqlStatement = new PelnemexSqlStatement { Statement = sqlStatement };
            // A fresh list on every call, so results of an earlier search on this object are
            // discarded.
            this.PrirefList = new PrirefList();

            var beginTime = DateTime.Now;
            databaseEngine.ExecuteSearchStatement(databaseInfo, pelnemexSqlStatement, this.PrirefList);

            this.ResponseTime = (DateTime.Now - beginTime).TotalMilliseconds;
            // Hits is the full number of prirefs the statement returned; no paging is applied
            // here.
            this.Hits = this.PrirefList.Count;
        }

        #endregion

        #region constructur, QueryOpen()

        /// <summary>
        /// Parses searchStatement into a search tree, adds the hidden filter and dataset clauses,
        /// then runs the whole search at once. That whole search is generate SQL, execute, filter,
        /// randomise, sort, page and facets. A SqlException along the way comes out as
        /// PelnemexSqlException.
        /// </summary>
        public Search(
            IDatabaseEngine databaseEngine,
            IPelnemexDatabaseInfo databaseInfo,
            string searchStatement,
            int languageNo = 0, // Languageno for language sensitive searches
            IList<string> datasets = null,  
            int startFrom = 1,
            int limit = 0,
            IEnumerable<string> facets = null, 
            string filter = null, // Query that is not user visible UVA
            int facetLimit = 10,
            IDictionary<string, IFacetField> facetFieldList = null)
        {
            //init
            if (databaseEngine == null)
            {
                throw new DatabaseEngineNullException("Search");
            }
            if (databaseInfo == null)
            {
                throw new DatabaseInfoIsNullException();
            }

            this.databaseEngine = databaseEngine;
            this.databaseInfo = databaseInfo;
            this.SearchStatement = searchStatement;
            this.PrirefList = new PrirefList(10000);
            var beginTime = DateTime.Now;

            //create searchtree
            this.searchTree = new SearchTree(databaseInfo, searchStatement, languageNo );

            //prirefs given in search?
            if (!searchTree.IsPrirefSearch)
            {
                // Priref searches skip this block, so neither the filter nor the dataset clause is
                // added to them.
                if (!string.IsNullOrWhiteSpace(filter) || (datasets != null && datasets.Count > 0))
                {
                    // Make sure uva query is appended to end
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        // The filter is ANDed on before the dataset clause is built, so it always
                        // ends up ahead of that clause.
                        searchTree.AddAndStatement(filter);
                    }

                    // Make sure all databases that are not the current, have a filter on dataset.
                    StringBuilder dsQuery = new StringBuilder();
                    bool first = true;
                    if (datasets != null)
                    {
                        // Only datasets other than the current one are listed. For example,
                        // datasets {"A","B","C"} with current dataset "B" give "dataset = A, C".
                        foreach (var ds in datasets)
                            if (ds != databaseInfo.CurrentDataset)
                            {
                                if (first)
                                {
                                    dsQuery.Append("dataset = ");
                                    first = false;
                                }
                                else dsQuery.Append(", ");
                                dsQuery.Append(ds);
                            }
                        // If every given dataset equals the current one, dsQuery stays empty and
                        // no dataset clause is added.
                        if (dsQuery.Length > 0) searchTree.AddAndStatement(dsQuery.ToString());
                    }
                }
            }

            //find prirefs in database
            try
            {
                //create hitlist of prirefs
                using (var hitList = new HitList(databaseEngine, "#hitlist"))
                {
                    //generate and execute sqlstatements
                    var pelnemexSqlStatement = new PelnemexSqlStatement();
                    // The engine receives both the statement object and the hit list; the text it
                    // returns is stored back into the statement before it is executed.
                    pelnemexSqlStatement.Statement = databaseEngine.GenerateSqlStatement(
                        databaseInfo,
                        searchTree,
                        pelnemexSqlStatement,
                        hitList);
                    // Execution fills hitList. Filters and randomising must then run on it before
                    // ExecuteSortStatement reads it, or the sorted list would not reflect them.
                    databaseEngine.ExecuteSearchStatement(databaseInfo, pelnemexSqlStatement, hitList);
                    hitList.ApplyFilters(databaseInfo, searchTree);
                    hitList.Randomize(searchTree.RandomStatement);

                    //sort prirefs
                    this.PrirefList = databaseEngine.ExecuteSortStatement(
                        databaseInfo,
                        searchTree,
                        hitList);

                    // Hits takes the count of the full sorted list before Limit(startFrom, limit)
                    // is applied. With 250 sorted hits, Hits stays 250 whichever page is kept.
                    this.Hits = this.PrirefList.Count;
                    this.PrirefList = this.PrirefList.Limit(startFrom, limit);


                    // Facets are counted over the whole hit list rather than the page. This must
                    // happen inside the using block, because hitList is disposed when it ends.
                    this.FacetList = databaseEngine.GetFacets(databaseInfo, facets, hitList, facetLimit, facetFieldList);

                    //store responsetime
                    this.ResponseTime = (DateTime.Now - beginTime).TotalMilliseconds;
                }
            }
            catch (SqlException sqlEx)
            {
                // The SqlException is wrapped together with the SqlStatement property, so callers
                // see one exception type for database errors.
                throw new PelnemexSqlException(this.SqlStatement, sqlEx);
            }
        }

        #endregion

        #region query

        /// <summary>
        /// Collects the LinkedSearch name of every requested field whose index type, as worked out
        /// by GetIndexType, is FreeText.
        /// </summary>
        private static IEnumerable<string> GetFreeTextIndexes(IRequestedFieldList searchFields)
        {
            var result = new List<string>();
            foreach(var rf in searchFields)
                if (GetIndexType(rf) == IndexType.FreeText) 
                    result.Add(rf.LinkedSearch);
            return result;
        }

        /// <summary>
        /// Builds one Equals leaf per free-text field, all using the same possibly truncated value,
        /// joined with the | operator. If no field has a free-text index the loop never runs and
        /// null is returned.
        /// </summary>
        private static SearchPage CreateWordSearch(IPelnemexDatabaseInfo databaseInfo, IRequestedFieldList searchFields, string searchValue, bool truncate)
        {
            SearchPage searchPage = null;
            var freeTextValue = GetWordTruncatedSearchValue(searchValue, truncate);
            var freeTextIndexes = GetFreeTextIndexes(searchFields);
            foreach (string freeTextIndex in freeTextIndexes)
                searchPage |= SearchLeaf.CreateSearchLeaf( databaseInfo, freeTextIndex, SearchOperator.Equals, freeTextValue);
            return searchPage;
        }
        
        /// <summary>
        /// Builds one Equals leaf per field that is not free text, joined with |. Date, time and
        /// numeric fields are left out when the value cannot be read as their type. With truncate
        /// on, "12" becomes "12*", which fails int.TryParse, so Value fields are skipped.
        /// </summary>
        private static SearchPage CreateTermSearch(IPelnemexDatabaseInfo databaseInfo, IRequestedFieldList freeFields, string searchValue, bool truncate)
        {
            SearchPage searchPage = null;
            var termValue = GetTermTruncatedSearchValue(searchValue, truncate);
            foreach (var field in freeFields)
            {
                switch (GetIndexType(field))
                {
                    case IndexType.Date:
                    case IndexType.Time:
                        {
                            int i;
                            // The leaf is added only when the value parses as a date key for this
                            // field; otherwise the field is skipped.
                            if (!DatabaseEngine.TryParsePelnemexDateKey(termValue, field.FieldInformation, out i))
                            {
                                continue;
                            }
                            break;
                        }
                    case IndexType.Value:
                        {
                            int i;
                            // Numeric indexes only get a leaf for whole numbers: "12" passes,
                            // while "abc" or "12*" are skipped.
                            if (!int.TryParse(termValue, out i))
                            {
                                continue;
                            }
                            break;
                        }
                    case IndexType.FreeText:
                        // Free-text fields are already covered by CreateWordSearch.
                        continue;
                }
                // Reached for Date, Time and Value fields whose parse succeeded, and for every
                // other index type, such as Text.
                searchPage |= SearchLeaf.CreateSearchLeaf(databaseInfo, field.LinkedSearch, SearchOperator.Equals, termValue);
            }
            return searchPage;
        }

        /// <summary>
        /// StartFrom is clamped to at least 1 for paging, while the record list gets the startFrom
        /// argument as passed. Only the first engine error is attached to the list; it is not
        /// thrown.
        /// </summary>
        public IPelnemexRecordList GetResultRecordList(PelnemexXmlType xmlType, int startFrom = 1, int limit = 0, bool debug = false)
        {
            var exceptions = new List<DatabaseEngineException>();
 
            //set startFrom and limit
            StartFrom = Math.Max(startFrom, 1);
            Limit = limit;

            //make sure we start at the beginning
            this.HitsOnDisplay = 0;

            //instantiate recordlist
            Pelnemex.Xml.PelnemexRecordList recordList = new PelnemexRecordList(xmlType)
                {
                    Search = this,
                    Hits = this.PrirefList.Count,
                    StartFrom = startFrom,
                    Limit = limit,
                    DbName = DbName,
                    DsName = DsName
                };
            recordList.SortStatement = searchTree == null ? string.Empty : searchTree.SortFields.ToString();
            recordList.SearchStatement = searchTree == null ? string.Empty : searchTree.ToString();

            // For the brief type no records are read, so HitsOnDisplay stays 0 and only the paging
            // fields are filled.
            if (xmlType != PelnemexXmlType.brief)
            {
                try
                {
                    GetRecordSubset(recordList);
                }
                catch (DatabaseEngineException ex)
                {
                    // An exception stops GetRecordSubset at that record. Records added before it
                    // stay in the list, and the error is reported through AddError.
                    exceptions.Add(ex);
                }
            }
            recordList.HitsOnDisplay = HitsOnDisplay;
            recordList.ResponseTime = ResponseTime;

            if (exceptions.Count > 0)
            {
                recordList.AddError(exceptions[0], debug);
            }
            return recordList;
        }

        private void GetRecordSubset(IPelnemexRecordList recordList)
        {
            string row = null;
            // Reads indexes StartFrom-1 up to StartFrom+Limit-2, never past Hits, or every hit
            // when Limit is 0. For example, StartFrom 11, Limit 10 and Hits 25 read indexes 10 to
            // 19.
            for (int i = StartFrom - 1; ((Limit == 0) || (i < StartFrom + Limit - 1)) && (i < Hits); i++)
            {
                var record = databaseEngine.ReadRecord(databaseInfo, PrirefList[i]);

                // A missing record is not added but still counts toward HitsOnDisplay below.
                if (record != null)
                {
                    recordList.AddRecord(record);
                    if (IsGroupedSearch)
                    {
                        // Keeps the value of the first group field, as returned by record[name,
                        // 1], for the last record found. CheckAndAddGroupRecordsToPelnemexXml
                        // compares the following records with it.
                        row = record[searchTree.GroupFields.First().FieldInfo.Name, 1];
                    }
                }
                HitsOnDisplay++;
            }

            if (IsGroupedSearch)
            {
                // For grouped searches the page is extended with the following records that share
                // the group value of the last record read.
                this.CheckAndAddGroupRecordsToPelnemexXml(
                    recordList,
                    row,  
                    Limit);                    
            }
        }

        /// <summary>
        /// Adds the records following the current page that still belong to the group of the last record.
        /// At most half a page of extra records is read.
        /// </summary>
        private double CheckAndAddGroupRecordsToPelnemexXml(IPelnemexRecordList recordList, string lastGroupValue, int limit)
        {
            bool sameGroup = true;
            // Starts right after the records already shown on this page.
            int index = StartFrom + HitsOnDisplay - 1;
            // With StartFrom 1 and limit 10, maxIndex is 15. After a full page, indexes 10 to 14
            // can be read. With limit 0, maxIndex equals StartFrom-1 and no extra record is read.
            int maxIndex = StartFrom - 1 + (int)(limit * 1.5);
            double result = 0d;
            string groupFieldName = searchTree.GroupFields.First().FieldInfo.Name;
            for (; index < PrirefList.Count && sameGroup && index < maxIndex; index++)
            {
                var record = databaseEngine.ReadRecord(databaseInfo, PrirefList[index]);
                // Missing records are skipped without ending the group.
                if (record != null)
                {
                    string groupValue = record[groupFieldName, 1];
                    // The first record with a different group value ends the loop; records after
                    // it are not checked.
                    sameGroup = sameGroup && groupValue == lastGroupValue;
                    if (sameGroup)
                    {
                        recordList.AddRecord(record);
                        HitsOnDisplay++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the records of the given recordset as a record list of the given xmlType.
        /// For xmlType brief no records are read, only the paging information is filled.
        /// Records in the recordset that cannot be found are added as deleted records.
        /// </summary>
        /// <param name="xmlType">The type of the resulting record list</param>
        /// <param name="recordSet">List of PRIREF's of records we want as result.</param>
        /// <param name="startFrom">First record we want as result, this defaults to 1 (and if we
        /// put in lower values, it is also set to 1</param>
        /// <param name="limit">How many records do we want to return, 0 (default) means all</param>
        /// <param name="debug">Must the result contain debugging info</param>
        /// <returns>record list containing all (or not all) records matching
        /// the given recordset</returns>
        public IPelnemexRecordList ReadOaiResultSet( PelnemexXmlType xmlType, List<int> recordSet, 
            int startFrom = 1, int limit = 0, bool debug = false)
        {
            // Reads the given priref list instead of PrirefList. Each record is wrapped in its own
            // try, so one failing record does not stop the rest.
            PelnemexRecordList recordList = new PelnemexRecordList(xmlType);

            var exceptions = new List<DatabaseEngineException>();

            StartFrom = startFrom;
            Limit = limit;
            HitsOnDisplay = 0;

            // Cope with view / oai query errors
            StartFrom = Math.Max(StartFrom, 1);

            
            // Stops at the page end, at Hits from the search and at the end of recordSet,
            // whichever comes first. For example, StartFrom 1, limit 0, Hits 40 and 30 pref
            // numbers read indexes 0 to 29.
            for (int i = StartFrom - 1; ((limit == 0) || (i < StartFrom + limit - 1)) && (i < Hits) && (i < recordSet.Count); i++)
            {
                try
                {
                    // With the brief type nothing is read, but HitsOnDisplay still counts each
                    // index in range.
                    if (xmlType != PelnemexXmlType.brief)
                    {
                        var record = databaseEngine.ReadRecord(databaseInfo, recordSet[i]);

                        if (record != null)
                        {
                             recordList.AddRecord(record);
                        }
                        else
                        {
                            // A priref the engine cannot read is reported as a deleted record,
                            // stamped with the current time, so the caller still sees every
                            // requested number.
                            recordList.AddRecord ( new PelnemexRecord (databaseEngine,databaseInfo){Priref=recordSet[i],Modification=DateTime.Now,Deleted=true});
                        }
                    }
                    HitsOnDisplay++;
                }
                catch (DatabaseEngineException ex)
                {
                    // The error is kept and the loop goes on with the next priref; only the first
                    // error is attached to the list.
                    exceptions.Add(ex);
                }
            }

            
            // Hits here is the size of the given record set, not the Hits of the search.
            recordList.Hits = recordSet.Count;
            recordList.StartFrom = StartFrom;

            recordList.SearchStatement = searchTree == null ? string.Empty : searchTree.ToString();
            recordList.SortStatement = searchTree == null ? string.Empty : searchTree.SortFields.ToString();
            recordList.Limit = limit;
            recordList.HitsOnDisplay = HitsOnDisplay;
            recordList.ResponseTime = ResponseTime;
            recordList.DbName = DbName;
            recordList.DsName = DsName;
            if (exceptions.Count > 0)
            {
                recordList.AddError(exceptions[0], debug);
            }
            return recordList;
        }

        #endregion

        /// <summary>
        /// Empty when there is no database info.
        /// </summary>
        public string DbName
        {
            get
            {
                return databaseInfo == null ? string.Empty : databaseInfo.BaseName;
            }
        }

        /// <summary>
        /// Set by ExecuteSqlDirect, the second constructor and Query; it holds the total number of
        /// hits, not the page size.
        /// </summary>
        public int Hits
        {
            get;
            private set;
        }

        /// <summary>
        /// Null, not empty, when there is no database info.
        /// </summary>
        public string DsName
        {
            get
            {
                return databaseInfo != null ? databaseInfo.CurrentDataset : null;
            }
        }

        /// <summary>
        /// Searches every given field for one value by ORing a word search over free-text indexes
        /// with a term search over the other indexes. Extra clauses are then ANDed on and the
        /// search runs like the second constructor, but without randomising.
        /// </summary>
        public void Query(
            ISearchFieldList searchFields,
            string searchValue,
            List<string> datasets = null,
            int startFrom = 1,
            int limit = 0,
            bool truncate = false,
            IEnumerable<string> facets = null,
            string addToQuery = null,
            int facetLimit = 10,
            IDictionary<string,IFacetField> facetFieldList = null,
            string sort = null,
            string filter = null)
        {
            //checks
            if (databaseEngine == null)
            {
                throw new DatabaseEngineNullException("Query");
            }
            // A missing or empty field list and a null or empty value are rejected before any tree
            // is built.
            if (searchFields == null || searchFields.Count == 0)
            {
                throw new NoSearchFieldsException();
            }
            if (string.IsNullOrEmpty(searchValue))
            {
                throw new NoSearchStatementException();
            }

            //searchterm between double quotes
            if (searchValue.StartsWith("\"") && searchValue.EndsWith("\""))
                searchValue = searchValue.Substring(1, searchValue.Length - 2);
            
            // --------------------
            // create searchtree
            // --------------------
            this.searchTree = new SearchTree
                {
                    DatabaseInfo = this.databaseInfo,
                    Root = CreateWordSearch(databaseInfo, searchFields, searchValue, truncate)
                        | CreateTermSearch(databaseInfo, searchFields, searchValue, truncate)
                };
            // ANDed in this order: filter, addToQuery, the field list's own AddToQuery, then
            // datasets. The filter is added whenever it is non-null, even if blank, while
            // addToQuery must contain text.
            if (filter != null) searchTree.AddAndStatement(filter);
            if (!string.IsNullOrWhiteSpace(addToQuery)) searchTree.AddAndStatement(addToQuery);
            if (searchFields.AddToQuery != null) searchTree.AddAndStatement(searchFields.AddToQuery);
            // Unlike the second constructor, all datasets are listed, including the current one,
            // joined without spaces: {"A","B"} gives "dataset = A,B".
            if (datasets != null && datasets.Count != 0) searchTree.AddAndStatement(string.Format("dataset = {0}", string.Join(",", datasets)));
            if (!string.IsNullOrWhiteSpace(sort))
                searchTree.AddSortStatement(sort);

            //find prirefs in database
            var beginTime = DateTime.Now;
            var pelnemexSqlStatement = new PelnemexSqlStatement();
            try
            {
                //create hitlist of prirefs
                using (var hitList = new HitList(databaseEngine, "#hitlist"))
                {
                    //generate and execute sqlstatements
                    pelnemexSqlStatement.Statement = databaseEngine.GenerateSqlStatement(
                        databaseInfo, searchTree, pelnemexSqlStatement, hitList);
                    databaseEngine.ExecuteSearchStatement(databaseInfo, pelnemexSqlStatement, hitList);
                    hitList.ApplyFilters(databaseInfo, searchTree);
                    
                    // Taken from the hit list after filtering and before sorting and Limit, so it
                    // is the total hit count.
                    this.Hits = hitList.Hits;
                    
                    //sort prirefs
                    this.PrirefList = databaseEngine.ExecuteSortStatement(databaseInfo, searchTree, hitList);
                    // Only the requested page is kept in PrirefList; Hits keeps the total.
                    this.PrirefList = this.PrirefList.Limit(startFrom, limit);

                    // Facets are counted over all hits before the hit list is disposed.
                    this.FacetList = databaseEngine.GetFacets( databaseInfo, facets, hitList, facetLimit, facetFieldList);
                   
                    //store responsetime
                    this.ResponseTime = (DateTime.Now - beginTime).TotalMilliseconds;
                }
            }
            catch (SqlException sqlEx)
            {
                throw new PelnemexSqlException(this.SqlStatement, sqlEx);
            }
        }

        /// <summary>
        /// Checks each trimmed name against the database and throws DatasetNotFoundException for
        /// the first unknown one. A null list passes.
        /// </summary>
        private void ValidateDatasets(IEnumerable<string> datasets)
        {
            if (datasets != null)
            {
                foreach (var datasetName in datasets)
                {
                    var dataset = databaseInfo.FindDataset(datasetName.Trim());
                    if (dataset == null)
                    {
                        throw new DatasetNotFoundException(datasetName, databaseInfo);
                    }
                }
            }
        }

        #region query part solving methods

        /// <summary>
        /// Splits on FreeText.Separators and returns the parts as an array, each ending in exactly
        /// one added '*' unless it already ended with one.
        /// </summary>
        private static string[] GetWordTruncatedSearchValue(string value)
        {
            string[] values = value.Split(FreeText.Separators);
            for (int i = 0; i < values.Length; i++)
            {
                string v = values[i];
                values[i] = v + (v.EndsWith("*") ? string.Empty : "*");
            }
            return values;
        }

        /// <summary>
        /// Removes all trailing '*' and then adds one, so "ab**" and "ab" both become "ab*".
        /// </summary>
        private string GetTermTruncatedSearchValue(string value)
        {
            var val = value.TrimEnd(new[] { '*'});
            return string.Format("{0}*", val);
        }

        /// <summary>
        /// Follows only the first subfield at each level, joined with "-&gt;". A field "a" whose
        /// subfields are "b" then "c" gives "a-&gt;b", or a deeper chain if "b" has subfields of
        /// its own.
        /// </summary>
        private string BuildLinkedSearch(IRequestedField requestedField)
        {
            string sub = requestedField.FieldInformation.Name;
            if (requestedField.SubFields != null && requestedField.SubFields.Count > 0)
            {
                foreach (var subrf in requestedField.SubFields)
                {
                    sub += "->" + BuildLinkedSearch(subrf);
                    break;
                }
            }
            return sub;
        }

        /// <summary>
        /// With truncate off the value is returned unchanged. With truncate on, if the separators
        /// split "old map*" into "old" and "map*", the result is "old* map*". The parts are always
        /// rejoined with single spaces, whatever separated them.
        /// </summary>
        private static string GetWordTruncatedSearchValue(string value, bool truncate)
        {
            if (truncate)
            {
                string[] values = value.Split(FreeText.Separators);
                for (int i = 0; i < values.Length; i++)
                {
                    if (truncate && !values[i].EndsWith("*"))
                    {
                        values[i] += "*";
                    }
                }
                return string.Join(" ", values);
            }
            return value;
        }

        /// <summary>
        /// "map" becomes "map*" when truncate is on; "map*" and any value with truncate off stay as
        /// they are.
        /// </summary>
        private static string GetTermTruncatedSearchValue(string value, bool truncate)
        {
            if (!truncate || value.EndsWith("*"))
            {
                return value;
            }
            return value + "*";
        }

        #endregion

        /// <summary>
        /// Set by the paging methods: StartFrom is 1-based and Limit 0 means no limit.
        /// </summary>
        public int StartFrom { get; protected set; }

        public int Limit
        {
            get;
            protected set;
        }

        /// <summary>
        /// Number of index positions read for the current page, including missing records and extra
        /// group records.
        /// </summary>
        public int HitsOnDisplay { get; protected set; }

        public string SqlStatement { get;  private set; }

        public double ResponseTime
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return searchTree.ToString();
        }

        /// <summary>
        /// True only when a search tree exists and has at least one group field. Only the first
        /// group field is used when pages are extended.
        /// </summary>
        public bool IsGroupedSearch
        {
            get
            {
                return (this.searchTree != null && this.searchTree.GroupFields != null && this.searchTree.GroupFields.Any()); 
            }
        }

        /// <summary>
        /// False when there is no search tree, as after the first constructor.
        /// </summary>
        public bool IsPrirefSearch { get {
            return this.searchTree != null && this.searchTree.IsPrirefSearch;
        } }

        public string SearchStatement { get; private set; }

        /// <summary>
        /// Defaults to Text. A linked field returns the key type of the preferred index of its link
        /// index field in the linked database at once. That skips the subfields, and if any lookup
        /// fails it stays Text and continues. Otherwise the field's own preferred index is used.
        /// Then each subfield whose type is not Text overrides the result, so the last one wins:
        /// own type Text with subfields Date then Value gives Value.
        /// </summary>
        private static IndexType GetIndexType(IRequestedField requestedField)
        {
            var indexType = IndexType.Text;

            // Linked fields
            var fieldInfo = requestedField.FieldInformation;
            if (fieldInfo != null)
            {
                if (fieldInfo.IsLinked)
                {
                    var linkedDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
                    if (linkedDatabaseInfo != null)
                    {
                        var linkIndexField = linkedDatabaseInfo.FindFieldFromDictionary(fieldInfo.LinkIndexTag);
                        if (linkIndexField != null)
                        {
                            var indexInfo = linkIndexField.PreferredIndex;
                            if (indexInfo != null)
                            {
                                return indexInfo.LogicalKeyType;
                            }
                        }
                    }
                }
                else
                {
                    if (fieldInfo.PreferredIndex != null)
                    {
                        indexType = fieldInfo.PreferredIndex.LogicalKeyType;
                    }
                }
            }

            // SubField indexes
            if (requestedField.SubFields != null)
            {
                foreach (var subField in requestedField.SubFields)
                {
                    var subFieldIndexType = GetIndexType(subField);
                    // Text subfields never override, so a field keeps its own type unless some
                    // subfield has a more specific one.
                    indexType = ((subFieldIndexType == IndexType.Text) ? indexType : subFieldIndexType);
                }
            }
            return indexType;
        }

        /// <summary>
        /// Holds the current page of prirefs after Limit; the record-list methods index into it.
        /// </summary>
        public IPrirefList PrirefList { get; set; }

        public PrirefList HitList { get; set; }
        
        public Dictionary<string, List<IFacet>> FacetList { get; set; }
    }
}
