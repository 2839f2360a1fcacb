/*
 * Implements the parts of the database engine that handle auto-numbering counters, facet counts
 * over a saved hit list, pointer file writes, link validation and record deletion. Facet requests
 * go from GetFacets to one SQL query per facet, run on the hit list's table and read back as
 * term/count pairs. The public pointer file batch methods each open a transaction, build one
 * PointerFile per input record, and roll back and rethrow on any failure. Shared static SQL text
 * and column maps for wordlist and pointer file storage sit at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using Pelnemex.Interfaces;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Record;
using Pelnemex.Setup;
using Pelnemex.Setup.Exceptions;
using Pelnemex.Xml;

using Telrarex.Normalization;

namespace Pelnemex.Database
{
    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine
    {

        #region Auto numbering

        /// <summary>
        /// Returns the next number for a database/tag pair and stores it back. For example, no row
        /// gives 1 and inserts it, while a stored 41 gives 42 and updates the row.
        /// </summary>
        public long GetCounterValue( string database, string tag )
        {
            // A blank tag is rejected before any SQL runs.
            if ( string.IsNullOrWhiteSpace( tag ) )
            {
                throw new InvalidCounterNameException( tag );
            }

            // The read and the write run on the same command object, one after the other.
            using ( IDbCommand command = CreateTransactionalCommand() )
            {
                long counter = 0;
                command.CommandText = string.Format( "select counter from auto_numbering where database_name = {0} and tag = {1}", Param(DatabaseParameter), Param("tag") );
                command.Parameters.Add( Parameter( DatabaseParameter, database, 0 ) );
                command.Parameters.Add( Parameter( "tag", tag, 0 ) );

                object value = command.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, which means the counter has never
                // been used.
                if ( value == null )
                {
                    counter = 1;
                    command.CommandText = string.Format( "insert into auto_numbering (counter, tag, database_name) values ({0}, {1}, {2})", Param("counter"), Param("tag"), Param(DatabaseParameter) );
                }
                else
                {
                    counter = Convert.ToInt64( value ) + 1;
                    command.CommandText = string.Format( "update auto_numbering set counter = {0} where database_name = {1} and tag = {2}",Param("counter"), Param(DatabaseParameter), Param("tag") );
                }

                // The parameter list is rebuilt because the write statement names three
                // placeholders where the select had two.
                command.Parameters.Clear();
                command.Parameters.Add( Parameter( "counter", counter, 0 ) );
                command.Parameters.Add( Parameter( "tag", tag, 0 ) );
                command.Parameters.Add( Parameter( DatabaseParameter, database, 0 ) );
                command.ExecuteNonQuery();

                return counter;
            }
        }

        #endregion

        #region Facets

        /// <summary>
        /// Returns null when facets is null and an empty dictionary when it is empty. A facet named
        /// twice is queried twice, and the later result replaces the earlier one under the same
        /// key.
        /// </summary>
        public Dictionary<string, List<IFacet>> GetFacets(IPelnemexDatabaseInfo databaseInfo, IEnumerable<string> facets, IHitList tempTable, int noFacets = 10, IDictionary<string, IFacetField> facetFieldList = null)
        {
            if (facets == null) { return null; }

            if (tempTable == null)
            {
                throw new ApiException("Temp table parameter is null");
            }

            Dictionary<string, List<IFacet>> facetListDictionary = new Dictionary<string, List<IFacet>>();
            foreach (string facet in facets)
            {
                int limit = noFacets;

                IFacetField metadataFacetField;
                // A per-facet Limit from facetFieldList overrides the noFacets default for that
                // facet only.
                if (facetFieldList != null && facetFieldList.TryGetValue(facet, out metadataFacetField))
                {
                    limit = metadataFacetField.Limit;
                }

                List<IFacet> facetList = GetFacetList(databaseInfo, facet, tempTable, limit);
                facetListDictionary[facet] = facetList;
            }

            return facetListDictionary;
        }

        /// <summary>
        /// Chooses the query shape by whether the field is linked; a name or tag not found in the
        /// database throws.
        /// </summary>
        private List<IFacet> GetFacetList(IPelnemexDatabaseInfo databaseInfo, string facet, IHitList savedHits, int noFacets)
        {
            IFieldInfo fieldInfo = databaseInfo.FindFieldByTagOrName(facet);
            if (fieldInfo == null)
            {
                throw new FieldNotFoundException(facet, databaseInfo.BaseName);
            }

            if (!fieldInfo.IsLinked)
            {
                return GetFacetListForFlatField(databaseInfo, fieldInfo, savedHits, noFacets);
            }
            else
            {
                return GetFacetListForLinkedField(databaseInfo, fieldInfo, savedHits, noFacets);
            }
        }

        /// <summary>
        /// Counts display terms from the field's preferred index over the records in the saved hit
        /// list and keeps the noFacets most frequent. For example, if three hits hold "oak", "oak"
        /// and "pine", the rows are oak 2 and pine 1. A limit of 0 yields "top 0" and no rows.
        /// </summary>
        private List<IFacet> GetFacetListForFlatField(IPelnemexDatabaseInfo databaseInfo, IFieldInfo fieldInfo, IHitList savedHits, int noFacets)
        {
            // Facets need an index; a field without a preferred index throws.
            IIndexInfo indexInfo = fieldInfo.PreferredIndex;
            if (indexInfo == null)
            {
                throw new FieldNotIndexedException(fieldInfo.Name, fieldInfo.DatabaseInfo.BaseName);
            }

            string indexTable = Name(indexInfo.TableName);
            string displayTerm = string.Format("{0}.displayterm", indexTable);
            var dbTableName = Name(fieldInfo.DatabaseInfo.BaseName);
            string sqlCommand = string.Format("select top {0} {1}, count({2}) as hits from {3} inner join {4} on {5}.priref = {6}.priref ", noFacets, displayTerm, displayTerm, indexTable, dbTableName, indexTable, dbTableName) +
                                 string.Format("where {0}.priref in (select priref from {1}) group by {2} order by hits desc", dbTableName, savedHits.TableName, displayTerm);

            return RunFacetQuery(sqlCommand);
        }

        /// <summary>
        /// For a linked field, the index's term column holds the linked record's priref. The query
        /// joins through it to the linked index, so the counted display terms come from the linked
        /// database.
        /// </summary>
        private List<IFacet> GetFacetListForLinkedField(IPelnemexDatabaseInfo databaseInfo, IFieldInfo fieldInfo, IHitList savedHits, int noFacets)
        {
            IIndexInfo indexInfo = fieldInfo.PreferredIndex;
            if (indexInfo == null)
            {
                throw new FieldNotIndexedException(fieldInfo.Name, fieldInfo.DatabaseInfo.BaseName);
            }

            // The linked field is found by the field's LinkIndexTag; a missing field or a missing
            // index on it throws.
            IFieldInfo linkedFieldInfo = fieldInfo.LinkedDatabaseInfo.FindFieldInfo(fieldInfo.LinkIndexTag);
            if (linkedFieldInfo == null)
            {
                throw new FieldNotFoundException(fieldInfo.LinkIndexTag, fieldInfo.LinkedDatabaseInfo.BaseName);
            }

            IIndexInfo linkedIndexInfo = linkedFieldInfo.PreferredIndex;
            if (linkedIndexInfo == null)
            {
                throw new FieldNotIndexedException(fieldInfo.LinkIndexTag, fieldInfo.LinkedDatabaseInfo.BaseName);
            }

            string dbTableName = Name(fieldInfo.DatabaseInfo.BaseName);
            string indexTable = Name(indexInfo.TableName);
            string linkDbTableName = Name(linkedFieldInfo.DatabaseInfo.BaseName);
            string linkIndexTable = Name(linkedIndexInfo.TableName);

            string displayTerm = string.Format("{0}.displayterm", Name(linkedIndexInfo.TableName));

            string sqlCommand = string.Format("select top {0} {1}, count({2}) as hits from {3} ", noFacets, displayTerm, displayTerm, dbTableName) +
                                 string.Format("inner join {0} on {1}.priref = {2}.priref ", indexTable, indexTable, dbTableName) +
                                 string.Format("inner join {0} on {1}.term = {2}.priref where {3}.priref in (select priref from {4}) and {5}.domain = '' ", linkIndexTable, indexTable, linkIndexTable, dbTableName, savedHits.TableName, linkIndexTable) +
                                 string.Format("group by {0} order by hits desc", displayTerm);

            return RunFacetQuery(sqlCommand);
        }

        /// <summary>
        /// Runs a facet query and turns each row into a Facet, keeping the order the SQL returned
        /// (highest count first).
        /// </summary>
        private List<IFacet> RunFacetQuery(string sqlCommand)
        {
            List<IFacet> facetList = new List<IFacet>();

            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = sqlCommand;
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The direct casts require the display term column to be a non-null string
                        // and hits to come back as an int.
                        facetList.Add(new Facet() { Term = (string)reader[DisplayTermParameter], Count = (int)reader["hits"] });
                    }
                }
            }

            return facetList;
        }

        #endregion

        #region Events

        public event EventHandler<IIndexErrorEventArgs> IndexError;

        public event EventHandler<IKeyInfoEventArgs> KeyAdded;

        public event EventHandler<IKeyInfoEventArgs> KeyDeleted;

        public event EventHandler<ILanguageRemovedEventArgs> LanguageRemoved;

        #endregion

        #region Pointer Files

        /// <summary>
        /// Returns silently when the pointer file has no access list or the user owns it. Otherwise
        /// the highest Rights among entries whose Role is the user's name or "$REST" must not be
        /// below Write, or must equal Full. With entries Read for the user and Write for "$REST",
        /// rights ends as Write and the check passes.
        /// </summary>
        private void CheckPointerFileAccess(string databaseName, IPointerFile pointerFile, string userName)
        {
            if (pointerFile.AccessList.Count == 0 || pointerFile.Owner == userName) { return; }

            // Rights starts at None, so if no entry matches, the result depends on how None
            // compares to Write and Full.
            AccessType rights = AccessType.None;
            foreach (IAccessInfo accessInfo in pointerFile.AccessList)
            {
                if (accessInfo.Role == userName || accessInfo.Role == "$REST")
                {
                    if (accessInfo.Rights > rights)
                    {
                        rights = accessInfo.Rights;
                    }
                }
            }

            if (rights < AccessType.Write && rights != AccessType.Full)
            {
                throw new PointerFileNoWriteAccessException(databaseName, pointerFile.Number);
            }
        }

        /// <summary>
        /// Checks each record's number and rewrites it as an existing pointer file, all in one
        /// transaction.
        /// </summary>
        public IPelnemexRecordList UpdatePointerFiles(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecordList pointerFileList, string userName)
        {
            try
            {
                BeginTransaction();

                foreach (IPelnemexRecord pelnemexRecord in pointerFileList)
                {
                    UpdatePointerFile(databaseInfo, pelnemexRecord, userName);
                }

                Commit();

                return pointerFileList;
            }
            catch (Exception)
            {
                // Any failure rolls back the whole batch before the exception is rethrown.
                RollBack();
                throw;
            }
        }

        private void UpdatePointerFile(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord pelnemexRecord, string userName)
        {
            // int.Parse throws on a blank or non-numeric number. Zero or a negative number is
            // refused here, so only positive numbers reach WritePointerFile.
            int pfNumber = int.Parse(pelnemexRecord["number"]);
            if (pfNumber <= 0)
            {
                throw new InvalidPointerFileNumberException(pfNumber.ToString());
            }

            WritePointerFile(databaseInfo, pelnemexRecord, userName);
        }

        /// <summary>
        /// Creates a pointer file for each record and sets Hits to the number created. Hits is
        /// assigned only after Commit succeeds.
        /// </summary>
        public IPelnemexRecordList InsertPointerFiles(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecordList pointerFiles, string userName)
        {
            try
            {
                BeginTransaction();

                int noInsertedPointerFiles = 0;
                // The foreach casts each element to PelnemexRecord; any other record type throws
                // InvalidCastException and triggers the rollback.
                foreach (PelnemexRecord newPointerFile in pointerFiles)
                {
                    InsertPointerFile(databaseInfo, newPointerFile, userName);
                    noInsertedPointerFiles++;
                }

                Commit();

                pointerFiles.Hits = noInsertedPointerFiles;
                return pointerFiles;
            }
            catch (Exception)
            {
                RollBack();
                throw;
            }
        }

        /// <summary>
        /// Fills every part of a new PointerFile from the record before it is written. Unlike
        /// WritePointerFile, it sets no creation or modification dates here.
        /// </summary>
        private void InsertPointerFile(IPelnemexDatabaseInfo databaseInfo, PelnemexRecord pelnemexRecord, string userName)
        {
            PointerFile pointerFile = new PointerFile(databaseInfo, userName);
            AddHeaderToPointerFile(pelnemexRecord, pointerFile);
            AddHitListToPointerFile(databaseInfo, pelnemexRecord, pointerFile);
            AddRightsToPointerFile(pelnemexRecord, pointerFile);
            AddEmailsToPointerFile(pelnemexRecord, pointerFile);

            WriteNewPointerFile(databaseInfo.BaseName, pointerFile);

            // A number already present in the record is kept; only a blank one is filled with the
            // number the written pointer file holds.
            if (string.IsNullOrWhiteSpace(pelnemexRecord["number"]))
            {
                pelnemexRecord["number"] = pointerFile.Number.ToString();
            }
        }

        public IPelnemexRecordList WritePointerFiles(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecordList pointerFileList, string userName)
        {
            try
            {
                BeginTransaction();

                foreach (IPelnemexRecord pelnemexRecord in pointerFileList)
                {
                    WritePointerFile(databaseInfo, pelnemexRecord, userName);
                }

                Commit();

                return pointerFileList;
            }
            catch (Exception)
            {
                RollBack();
                throw;
            }
        }

        /// <summary>
        /// Saves a pointer file from a record. A blank number means 0 and a new file. A positive
        /// number must name an existing file the user may write. With a negative number, none of
        /// the record's fields are copied and only Number is set by this method before the write.
        /// </summary>
        private void WritePointerFile(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord pelnemexRecord, string userName)
        {
            PointerFile pointerFile = new PointerFile(databaseInfo, userName);

            string number = pelnemexRecord["number"];
            pointerFile.Number = string.IsNullOrWhiteSpace(number) ? 0 : int.Parse(number);
            bool isNewPointerFile = pointerFile.Number == 0;
            if (pointerFile.Number >= 0)
            {
                IPointerFile existingPointerFile = null;
                if (pointerFile.Number > 0)
                {
                    // The existing file is read only to check that it exists, check access and
                    // keep its creation date.
                    existingPointerFile = ReadPointerFile(databaseInfo, pointerFile.Number, true, true);
                    if (existingPointerFile == null)
                    {
                        throw new PointerFileDoesNotExistException(databaseInfo.BaseName, pointerFile.Number);
                    }

                    CheckPointerFileAccess(databaseInfo.BaseName, existingPointerFile, userName);
                }

                AddHeaderToPointerFile(pelnemexRecord, pointerFile);

                DateTime writeUpDate = DateTime.Now;
                // An existing file keeps its original creation date. A new one gets the same
                // timestamp for creation and modification.
                pointerFile.DateCreated = existingPointerFile != null ? existingPointerFile.DateCreated : writeUpDate;
                pointerFile.DateModified = writeUpDate;

                AddHitListToPointerFile(databaseInfo, pelnemexRecord, pointerFile);
                AddRightsToPointerFile(pelnemexRecord, pointerFile);
                AddEmailsToPointerFile(pelnemexRecord, pointerFile);
            }

            WriteNewPointerFile(databaseInfo.BaseName, pointerFile);

            // The flag is taken before the write, because the new number is only known after
            // WriteNewPointerFile.
            if (isNewPointerFile)
            {
                pelnemexRecord["number"] = pointerFile.Number.ToString();
            }
        }

        /// <summary>
        /// Copies the text fields as they are, possibly null. It parses optional dates, enums and
        /// integers only when their value is non-blank, so a malformed value throws instead of
        /// being skipped.
        /// </summary>
        private void AddHeaderToPointerFile(IPelnemexRecord pelnemexRecord, PointerFile pointerFile)
        {
            pointerFile.Title = pelnemexRecord[TitleParameter];
            pointerFile.Comment = pelnemexRecord["comment"];
            pointerFile.Subject = pelnemexRecord[SubjectParameter];
            pointerFile.SelectionStatement = pelnemexRecord[SelectionStatementParameter];
            pointerFile.Owner = pelnemexRecord[OwnerParameter];
            pointerFile.Frequency = pelnemexRecord[FrequencyParameter];

            string expires = pelnemexRecord[ExpiresParameter];
            if (!string.IsNullOrWhiteSpace(expires))
            {
                // DateTime.Parse uses the current thread culture for these strings.
                pointerFile.Expires = DateTime.Parse(expires);
            }

            string lastRun = pelnemexRecord[LastRunParameter];
            if (!string.IsNullOrWhiteSpace(lastRun))
            {
                pointerFile.LastRun = DateTime.Parse(lastRun);
            }

            string pruneMode = pelnemexRecord[PruneModeParameter];
            if (!string.IsNullOrWhiteSpace(pruneMode))
            {
                // Enum.Parse is case-sensitive here and accepts either a member name or a numeric
                // string.
                pointerFile.PruneMode = (SdiPruningType)Enum.Parse(typeof(SdiPruningType), pruneMode);
            }

            string deliveryMethod = pelnemexRecord[DeliveryMethodParameter];
            if (!string.IsNullOrWhiteSpace(deliveryMethod))
            {
                pointerFile.DeliveryMethod = (SdiDeliveryMethodType)Enum.Parse(typeof(SdiDeliveryMethodType), deliveryMethod);
            }

            string mailFormat = pelnemexRecord[MailFormatParameter];
            if (!string.IsNullOrWhiteSpace(mailFormat))
            {
                pointerFile.MailFormat = int.Parse(mailFormat);
            }

            string suspended = pelnemexRecord[SuspendedParameter];
            if (!string.IsNullOrWhiteSpace(suspended))
            {
                pointerFile.Suspended = int.Parse(suspended);
            }

            pointerFile.OutputFormat = pelnemexRecord[OutputFormatParameter];
            pointerFile.Caption = pelnemexRecord[CaptionParameter];

            string language = pelnemexRecord[LanguageParameter];
            if (!string.IsNullOrWhiteSpace(language))
            {
                pointerFile.Language = (LanguageType)Enum.Parse(typeof(LanguageType), language);
            }
        }

        /// <summary>
        /// Explicit "hit" repeats win. Only when there are none and a selection statement exists
        /// does it run a search and store every priref found. HitCount is set to the number of hits
        /// added, so no hits and no statement give 0.
        /// </summary>
        private void AddHitListToPointerFile(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord pelnemexRecord, IPointerFile pointerFile)
        {
            int noHits = pelnemexRecord.RepCount("hit");
            if (noHits == 0 && !string.IsNullOrWhiteSpace(pointerFile.SelectionStatement))
            {
                Search query = new Search(this, databaseInfo, pointerFile.SelectionStatement,
                    (int)pointerFile.Language, null, 1, 0, null, null, 10, null);

                pointerFile.HitCount = query.PrirefList.Count;
                foreach (var priref in query.PrirefList)
                {
                    // Search hits are stored with an empty second value, the same as hits copied
                    // from the record.
                    pointerFile.HitList.Add(new PointerFileHit(priref, string.Empty));
                }
            }
            else
            {
                pointerFile.HitCount = noHits;
                for (int i=0; i < noHits; i++)
                {
                    pointerFile.HitList.Add(new PointerFileHit(int.Parse(pelnemexRecord["hit", i]), string.Empty));
                }
            }
        }

        /// <summary>
        /// Pairs the i-th "access" role with the i-th rights value, so both must have the same
        /// number of occurrences. A missing or unknown rights value makes Enum.Parse throw.
        /// </summary>
        private void AddRightsToPointerFile(IPelnemexRecord pelnemexRecord, IPointerFile pointerFile)
        {
            int noRights = pelnemexRecord.RepCount("access");
            for (int i = 0; i < noRights; i++)
            {
                pointerFile.AccessList.Add(new AccessInfo {Role = pelnemexRecord["access", i], Rights = (AccessType)Enum.Parse(typeof(AccessType), pelnemexRecord[RightsParameter, i])});
            }
        }

        /// <summary>
        /// Adds each "address" occurrence in order, without checking its format.
        /// </summary>
        private void AddEmailsToPointerFile(IPelnemexRecord pelnemexRecord, IPointerFile pointerFile)
        {
            int noEmails = pelnemexRecord.RepCount("address");
            for (int i = 0; i < noEmails; i++)
            {
                pointerFile.EmailList.Add(pelnemexRecord["address", i]);
            }
        }

        #endregion

        #region ValidateRecord

        /// <summary>
        /// Returns a list holding only the link errors found, not the valid records. Only
        /// LinkedRecordNotFoundException is caught. Any other exception stops the whole call. A
        /// record stops at its first failing link, so later fields of that record are not checked.
        /// </summary>
        public IPelnemexRecordList ValidateRecord(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecordList recordList, List<string> fields, bool debug)
        {
            PelnemexRecordList invalidRecords = new PelnemexRecordList(PelnemexXmlType.PelnemexXmlM3);

            foreach (IPelnemexRecord pelnemexRecord in recordList)
            {
                try
                {
                    foreach (IPelnemexFieldAttribute attribute in pelnemexRecord)
                    {
                        // An unknown tag gives null fieldInfo, which ValidateField ignores.
                        IFieldInfo fieldInfo = databaseInfo.FindFieldByTagOrName(attribute.Tag);
                        ValidateField(fieldInfo, attribute.Occ, attribute.Data, fields);
                    }
                }
                catch (LinkedRecordNotFoundException ex)
                {
                    invalidRecords.AddError(ex, debug);
                    invalidRecords.AddExceptionInfo(new LinkExceptionInfo(ex.Database, ex.FieldName, ex.Occ, ex.Key));
                }
            }

            return invalidRecords;
        }

        /// <summary>
        /// Checks one field occurrence. Empty data and unknown fields are skipped. A null fields
        /// list or one holding "*" checks every field; otherwise only listed tags are checked. A
        /// linked field fails when ValidateLinkedField yields no matches.
        /// </summary>
        private void ValidateField(IFieldInfo fieldInfo, int occ, string data, List<string> fields)
        {
            if (string.IsNullOrEmpty(data) || fieldInfo == null) { return; }
            if (fields != null && !fields.Contains("*") && !fields.Contains(fieldInfo.Tag)) { return; }

            if (fieldInfo.IsLinked && ValidateLinkedField(fieldInfo, data).Count() == 0)
            {
                throw new LinkedRecordNotFoundException(DatabaseInfo.BaseName, fieldInfo.Name, occ, data);
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Removes the record's keys from each index except the primary index and word lists.
        /// </summary>
        private void DeleteIndexKeys(IPelnemexDatabaseInfo databaseInfo, int priref)
        {
            foreach (IIndexInfo indexInfo in databaseInfo.IndexList)
            {
                if (!indexInfo.IsPrimaryIndex && !indexInfo.IsWordList)
                {
                    DeleteKeys(indexInfo, priref);
                }
            }
        }

        /// <summary>
        /// Removes index keys first, then rights, then the record data. Rights are deleted only
        /// when both authorization tags are set.
        /// </summary>
        public void DeleteRecord(IPelnemexDatabaseInfo databaseInfo, int priref)
        {
            DeleteIndexKeys(databaseInfo, priref);

            if (!string.IsNullOrEmpty(databaseInfo.AuthorizationUserTag) && !string.IsNullOrEmpty(databaseInfo.AuthorizationRightsTag))
            {
                DeleteRights(databaseInfo, priref);
            }

            DeleteRecordData(databaseInfo, priref);
        }

        #endregion

        /// <summary>
        /// Static SQL text with numbered placeholders, built once for every instance.
        /// </summary>
        private static string addWordQuery = string.Format("insert into wordlist (term, displayterm, strippedterm, dmp_primary, dmp_secondary, language, wordnumber) values ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
            Param("0"), Param("1"), Param("2"), Param("3"), Param("4"), Param("5"), Param("6"));

        private static string findWordQuery = string.Format("select wordnumber from wordlist where term = {0} and language = {1}", Param("term"), Param("language"));
        /// <summary>
        /// A separate query is needed because "language = null" never matches in SQL; a missing
        /// language must be tested with "is null".
        /// </summary>
        private static string findWordWithoutLanguageQuery = string.Format("select wordnumber from wordlist where term = {0} and language is null", Param("term"));

        #region Pointer file constants

        /// <summary>
        /// Links a pointer file table column to the PointerFile property of the given name.
        /// </summary>
        private struct PropertyMapping
        {
            public string Column;
            public string Property;
            /// <summary>
            /// Set only on the "creation" entry, where it names the "modification" column.
            /// </summary>
            public string CopyFrom;
        }

        /// <summary>
        /// Column-to-property map for pointer file header rows; every entry but one leaves CopyFrom
        /// unset.
        /// </summary>
        private static PropertyMapping[] headerColumns = new PropertyMapping[] {
            new PropertyMapping { Column = "pfnumber", Property = "Number" },
            new PropertyMapping { Column = "owner", Property = "Owner" },
            new PropertyMapping { Column = "selectionstatement", Property = "SelectionStatement" },
            new PropertyMapping { Column = "sortstatement", Property = "SortStatement" },
            new PropertyMapping { Column = "printstatement", Property = "PrintStatement" },
            new PropertyMapping { Column = "hitcount", Property = "HitCount" },
            new PropertyMapping { Column = "modification", Property = "DateModified" },
            new PropertyMapping { Column = "lastrun", Property = "LastRun" },
            new PropertyMapping { Column = "expires", Property = "Expires" },
            new PropertyMapping { Column = "caption", Property = "Caption" },
            new PropertyMapping { Column = "facsname", Property = "FacsName" },
            new PropertyMapping { Column = "language", Property = "Language" },
            new PropertyMapping { Column = "prunemode", Property = "PruneMode" },
            new PropertyMapping { Column = "deliverymethod", Property = "DeliveryMethod" },
            new PropertyMapping { Column = "suspended", Property = "Suspended" },
            new PropertyMapping { Column = "limit", Property = "Limit" },
            new PropertyMapping { Column = "frequency", Property = "Frequency" },
            new PropertyMapping { Column = "printerdestination", Property = "PrinterDestination" },
            new PropertyMapping { Column = "subject", Property = "Subject" },
            new PropertyMapping { Column = "pfcomment", Property = "Comment" },
            new PropertyMapping { Column = "outputformat", Property = "OutputFormat" },
            new PropertyMapping { Column = "randomizestatement", Property = "RandomizeCriterion" },
            new PropertyMapping { Column = "mailformat", Property = "MailFormat" },
            new PropertyMapping { Column = "creation", Property = "DateCreated", CopyFrom = "modification" },
            new PropertyMapping { Column = "title", Property = "Title" }
        };

        private static DateTime startDate = new DateTime(1900, 1, 1);

        private static CultureInfo pelnemexCultureInfo = CultureInfo.CreateSpecificCulture( "" );

        #endregion

    }
}
