/*
 * Gives the database engine its per-record access checks, record locks and index scans, all built
 * as parameterised SQL on commands from CreateTransactionalCommand. Per-record rights are rows in
 * a table named after the base with a _record_access suffix, and AccessStatement and HasAccess
 * match them against the caller's Groups plus the user as roles. Locks are rows in recordlocks
 * keyed by priref and database_name, and AddLock consults WhoLockedRecord before inserting. Local,
 * free-text and linked scans share one pattern: a forward query finds a start key, an optional
 * step back moves it one page earlier, then a page is read from that key and neighbours are
 * probed. Each scan reuses one command and one PelnemexSqlStatement, whose parameter list carries
 * the access clause's values into every query through SetParameters.
 */
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Setup;
using Pelnemex.Xml;
using Telrarex.Normalization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Pelnemex.Database
{
    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine, IDisposable
    {
        /// <summary>
        /// Reads the owner column of one record in the base table; priref is an int, so it is
        /// formatted straight into the statement text.
        /// </summary>
        protected string GetOwner(IPelnemexDatabaseInfo databaseInfo, int priref)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("select owner from {0} where priref = {1}", Name(databaseInfo.BaseName), priref);
                object scalar = command.ExecuteScalar();
                // A missing row (null) and a NULL column (DBNull) both come back as an empty
                // string, so callers cannot tell "no record" from "no owner".
                return scalar == null ? string.Empty : scalar == DBNull.Value ? string.Empty : scalar.ToString();
            }
        }

        protected void UpdateOwnerColumn(IPelnemexDatabaseInfo databaseInfo, int priref, string owner)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // OwnerParameter is used both as the column name and as the placeholder name, so
                // the two must stay in step.
                command.CommandText = @"update " + Name(databaseInfo.BaseName) + " set " + Name(OwnerParameter) + " = " + Param(OwnerParameter) + " where " + Name(@"priref") + @" = " + Param(PrirefParameter);
                command.Parameters.Add(Parameter(OwnerParameter, owner));
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one priref/role/rights row into the base's _record_access table and returns the
        /// affected row count, normally 1.
        /// </summary>
        private int AddRights(IPelnemexDatabaseInfo databaseInfo, RecordAccessRight recordAccessRights)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = @"insert into " + Name(databaseInfo.BaseName + "_record_access") + " (" + Name(@"priref") + ", " + Name(RoleParameter) + ", " + Name(RightsParameter) + @") values  (" + Param(PrirefParameter) + ", " + Param(RoleParameter) + ", " + Param(RightsParameter) + ")";
                command.Parameters.Add(Parameter(PrirefParameter, recordAccessRights.Priref));
                command.Parameters.Add(Parameter(RoleParameter, recordAccessRights.Role));
                command.Parameters.Add(Parameter(RightsParameter, recordAccessRights.Rights));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes only rows matching priref, role and rights together; a row for the same record
        /// and role with other rights stays.
        /// </summary>
        private int DeleteRecordAccessRights(IPelnemexDatabaseInfo databaseInfo, RecordAccessRight recordAccessRights)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = @"delete " + " from " + Name(databaseInfo.BaseName + "_record_access") + " where " +
                    " (" + Name(@"priref") + " = " + Param(PrirefParameter) + " and "
                    + Name(RoleParameter) + " = " + Param(RoleParameter) + " and "
                    + Name(RightsParameter) + " = " + Param(RightsParameter) + ")";
                command.Parameters.Add(Parameter(PrirefParameter, recordAccessRights.Priref));
                command.Parameters.Add(Parameter(RoleParameter, recordAccessRights.Role));
                command.Parameters.Add(Parameter(RightsParameter, recordAccessRights.Rights));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every access row of the record, whatever its role or rights; returns how many
        /// rows went.
        /// </summary>
        private int DeleteRights(IPelnemexDatabaseInfo databaseInfo, int priref)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = @"delete " + " from " + Name(databaseInfo.BaseName + "_record_access") + " where " +
                    Name(@"priref") + " = " + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Appends all access rows stored for the record to indexRightsList; the list is not
        /// cleared first, so rows already in it are kept.
        /// </summary>
        private void GetIndexAccessRights(IPelnemexRecord record, RecordAccessRightsList indexRightsList)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = @"select priref, role, rights from " + Name(record.DatabaseInfo.BaseName + "_record_access") + " where priref = " + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, record.Priref));
                using (IDataReader rd = command.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Convert.ToInt32 accepts any numeric column type the provider returns,
                        // whereas role is read with GetString and so must be a non-null string.
                        int priref = Convert.ToInt32(rd.GetValue(0));
                        string role = rd.GetString(1);
                        int rights = Convert.ToInt32(rd.GetValue(2));
                        indexRightsList.Add(new RecordAccessRight(priref, role, rights));
                    }
                }
            }
        }

        /// <summary>
        /// Turns each role into a placeholder registered on the statement through NextParameter and
        /// joins them with ", ", e.g. two roles give two placeholders separated by one comma, for
        /// use inside an IN list.
        /// </summary>
        private string RolesParameters(PelnemexSqlStatement pelnemexSqlStatement, IEnumerable<string> roles)
        {
            StringBuilder rolesParameters = new StringBuilder();
            foreach (string role in roles)
            {
                if (rolesParameters.Length > 0)
                {
                    rolesParameters.Append(", ");
                }
                rolesParameters.Append(NextParameter(role, pelnemexSqlStatement));
            }
            return rolesParameters.ToString();
        }

        /// <summary>
        /// Yields an extra WHERE fragment only for the SeparateTables authorization type; for any
        /// other type it is empty and adds no filter.
        /// </summary>
        private string AccessStatement(PelnemexSqlStatement pelnemexSqlStatement, IPelnemexDatabaseInfo databaseInfo, int priref, string user)
        {
            if (databaseInfo.AuthorizationType == AuthorizationType.SeparateTables)
            {
                // The role list is the current Groups plus the user name when it is not blank, so
                // rights granted to the user personally count like group rights.
                List<string> roles = Groups != null ? Groups.ToList<string>() : new List<string>();
                if (!string.IsNullOrWhiteSpace(user))
                {
                    roles.Add(user);
                }
                // With Full default access the fragment keeps records that have a matching row
                // with rights > 0 (priref in); otherwise it drops records that have a matching row
                // with rights = 0 (priref not in).
                char rightsSign = databaseInfo.AuthorizationDefaultAccess == AccessType.Full ? '>' : '=';
                string notExists = databaseInfo.AuthorizationDefaultAccess == AccessType.Full ? string.Empty : " not ";
                return string.Format(" and priref {0} in (select priref from {1} where role in ({2}) and priref = {3} and rights {4} 0)",
                    notExists, Name(databaseInfo.BaseName + "_record_access"), RolesParameters(pelnemexSqlStatement, roles), NextParameter(priref, pelnemexSqlStatement), rightsSign);
            }
            return string.Empty;
        }

        /// <summary>
        /// Answers access for one record with the same rules as AccessStatement, but as a direct
        /// query; any authorization type other than SeparateTables always grants access.
        /// </summary>
        public bool HasAccess(IPelnemexDatabaseInfo databaseInfo, int priref, string user)
        {
            if (databaseInfo.AuthorizationType == AuthorizationType.SeparateTables)
            {
                PelnemexSqlStatement pelnemexSqlStatement = new PelnemexSqlStatement();
                List<string> roles = Groups != null ? Groups.ToList<string>() : new List<string>();
                if (!string.IsNullOrWhiteSpace(user))
                {
                    roles.Add(user);
                }
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    // The parameters created by RolesParameters and NextParameter land in this
                    // list and are copied onto the command below, so both must run before the copy
                    // loop.
                    pelnemexSqlStatement.ParameterList.Clear();
                    char rightsSign = databaseInfo.AuthorizationDefaultAccess == AccessType.Full ? '>' : '=';
                    command.CommandText = string.Format("select priref from {0} where role in ({1}) and priref = {2} and rights {3} 0",
                        Name(databaseInfo.BaseName + "_record_access"), RolesParameters(pelnemexSqlStatement, roles), NextParameter(priref, pelnemexSqlStatement), rightsSign);
                    foreach (string key in pelnemexSqlStatement.ParameterList.Keys)
                    {
                        command.Parameters.Add(Parameter(key, pelnemexSqlStatement.ParameterList[key].Value));
                    }
                    object scalar = command.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches: under Full default access a
                    // match grants access, under other defaults a match (rights = 0) denies it.
                    return databaseInfo.AuthorizationDefaultAccess == AccessType.Full ? scalar != null : scalar == null;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the id stored with the lock row for this record and database, or null when none
        /// exists; a priref of 0 or less never reaches the database.
        /// </summary>
        public string WhoLockedRecord(string database, int priref)
        {
            if (priref > 0)
            {
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    command.CommandText = string.Format("select id from recordlocks where priref = {0} and database_name = {1}", Param("priref"), Param(DatabaseParameter));
                    command.Parameters.Add(Parameter("priref", priref));
                    command.Parameters.Add(Parameter(DatabaseParameter, database));
                    object obj = command.ExecuteScalar();
                    // Convert.ToString turns a DBNull id into an empty string, which
                    // IsRecordLocked treats as unlocked.
                    return obj == null ? null : Convert.ToString(obj);
                }
            }
            return null;
        }

        /// <summary>
        /// True only when WhoLockedRecord yields a non-empty id, so a lock row with an empty or
        /// NULL id counts as no lock.
        /// </summary>
        public bool IsRecordLocked(string database, int priref)
        {
            return !string.IsNullOrEmpty(WhoLockedRecord(database, priref));
        }

        /// <summary>
        /// Inserts a lock row with the current local time and returns the affected row count; a
        /// priref of 0 or less returns 0 without touching the table.
        /// </summary>
        public int AddLock(string database, int priref, string userid, string info = null)
        {
            if (priref > 0)
            {
                // An existing lock by anyone, including the same user, raises
                // RecordAlreadyLockedException carrying both the requesting and the holding id.
                string otherUser = WhoLockedRecord(database, priref);
                if (!string.IsNullOrEmpty(otherUser))
                {
                    throw new RecordAlreadyLockedException(database, userid, otherUser, priref);
                }
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    // The info column is written only when the table has it and info is not blank;
                    // otherwise both the column and its placeholder are left out of the statement.
                    bool useInfo = InfoColumnExists && !string.IsNullOrWhiteSpace(info);
                    command.CommandText = string.Format("insert into recordlocks (priref, database_name, id, locktime{0})", useInfo ? ", info" : "");
                    command.CommandText += string.Format(" values ({0}, {1}, {2}, {3}{4})", Param("priref"), Param(DatabaseParameter), Param(UserIdParameter), Param("timeStamp"),
                        useInfo ? string.Format(", {0}", Param(LockInfoParameter)) : "");
                    command.Parameters.Add(Parameter("priref", priref));
                    command.Parameters.Add(Parameter(DatabaseParameter, database));
                    command.Parameters.Add(Parameter(UserIdParameter, userid));
                    command.Parameters.Add(Parameter("timeStamp", DateTime.Now));
                    if (useInfo)
                    {
                        // Info is cut to at most 100 characters, e.g. a 130-character note keeps
                        // its first 100.
                        string truncatedInfo = info.Substring(0, Math.Min(info.Length, 100));
                        command.Parameters.Add(Parameter(LockInfoParameter, truncatedInfo));
                    }
                    return command.ExecuteNonQuery();
                }
            }
            return 0;
        }

        /// <summary>
        /// Clears the whole lock table across every database name; returns the number of rows
        /// removed.
        /// </summary>
        public int DeleteAllLocks()
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = "delete from recordlocks";
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the locks of one base; when a dataset is given, only prirefs within its limits,
        /// both ends included by between, are removed.
        /// </summary>
        public int DeleteLocks(IPelnemexDatabaseInfo databaseInfo, IDatasetInfo datasetInfo = null)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("delete from recordlocks where database_name = {0}", Param(DatabaseParameter));
                command.Parameters.Add(Parameter(DatabaseParameter, databaseInfo.BaseName));
                if (datasetInfo != null)
                {
                    command.CommandText += string.Format(" and priref between {0} and {1}", Param("lower"), Param("upper"));
                    command.Parameters.Add(Parameter("lower", datasetInfo.LowerLimit));
                    command.Parameters.Add(Parameter("upper", datasetInfo.UpperLimit));
                }
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the lock of one record in one database; like the other lock calls it ignores
        /// prirefs of 0 or less and then returns 0.
        /// </summary>
        public int DeleteLock(string database, int priref)
        {
            if (priref > 0)
            {
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    command.CommandText = string.Format("delete from recordlocks where priref = {0} and database_name = {1}", Param("priref"), Param(DatabaseParameter));
                    command.Parameters.Add(Parameter("priref", priref));
                    command.Parameters.Add(Parameter(DatabaseParameter, database));
                    return command.ExecuteNonQuery();
                }
            }
            return 0;
        }

        public IList<IRecordLock> ListRecordLocks(IPelnemexDatabaseInfo databaseInfo)
        {
            return ListRecordLocks(databaseInfo.BaseName);
        }

        /// <summary>
        /// Lists lock rows, filtered to one database name when it is not null or empty, otherwise
        /// all of them.
        /// </summary>
        public IList<IRecordLock> ListRecordLocks(string databaseName)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                List<IRecordLock> recordLocks = new List<IRecordLock>();
                command.CommandText = string.Format("select priref, id, lockTime, database_name{0} from  recordlocks", InfoColumnExists ? ", info" : "" );
                if (!string.IsNullOrEmpty(databaseName))
                {
                    command.CommandText += string.Format(" where database_name = {0}", Param(DatabaseNameParameter));
                    command.Parameters.Add(Parameter(DatabaseNameParameter, databaseName));
                }
                using (IDataReader rd = command.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        int priref = Convert.ToInt32(rd["priref"]);
                        string databaseId = Convert.ToString(rd["id"]);
                        DateTime lockTime = Convert.ToDateTime(rd["lockTime"]);
                        string databaseNameString = Convert.ToString(rd["database_name"]);
                        // The info column is read only when it exists; a missing column or NULL
                        // value becomes an empty Notes string.
                        object info = InfoColumnExists ? rd[LockInfoParameter] : DBNull.Value;
                        // DatabaseName is set again from the row's database_name, so each lock
                        // carries its own stored name even when databaseName was empty and every
                        // lock was listed.
                        RecordLock r = new RecordLock(databaseName, priref, databaseId, lockTime)
                        {
                            DatabaseName = databaseNameString,
                            Notes = info == DBNull.Value ? string.Empty : (string)info
                        };
                        recordLocks.Add(r);
                    }
                }
                return recordLocks;
            }
        }

        /// <summary>
        /// Whether recordLocks has the info column is asked of ColumnExists only while
        /// infoColumnExists has no value; after that the cached answer is reused.
        /// </summary>
        private bool InfoColumnExists
        {
            get
            {
                if (!infoColumnExists.HasValue)
                {
                    infoColumnExists = ColumnExists("recordLocks", LockInfoParameter);
                }
                return infoColumnExists.Value;
            }
        }

        /// <summary>
        /// Sets or removes a lock and reports the result as an ADLIBXML record list whose Hits is
        /// the affected row count and whose Message is text.
        /// </summary>
        public IPelnemexRecordList LockRecord(IPelnemexDatabaseInfo databaseInfo, int priref, string userId, bool setLock, string info = null)
        {
            int nrLocks;
            string database = databaseInfo.BaseName;
            PelnemexRecordList result = new PelnemexRecordList(PelnemexXmlType.ADLIBXML);
            if (setLock)
            {
                nrLocks = AddLock(database, priref, userId, info);
                // Only a count of exactly 1 reads as success; 0 yields "has not been set". An
                // existing lock throws from AddLock instead of reaching this line.
                result.Message = string.Format("Record '{0}' has {1} been set for user '{2}'", priref, nrLocks == 1 ? "" : "not ", userId);
            }
            else
            {
                nrLocks = DeleteLock(database, priref);
                result.Message = string.Format("Record '{0}' has {1} been removed", priref, nrLocks == 1 ? "" : "not ");
            }
            result.Hits = nrLocks;
            return result;
        }


        /// <summary>
        /// Hits holds how many lock rows were deleted, while the message says unlocked whatever
        /// that count is.
        /// </summary>
        public IPelnemexRecordList UnlockRecord(IPelnemexDatabaseInfo databaseInfo, int priref)
        {
            return new PelnemexRecordList(PelnemexXmlType.ADLIBXML)
                {
                    Hits = DeleteLock(databaseInfo.BaseName, priref),
                    Message = string.Format("Record '{0}' in database '{1}' unlocked", priref, databaseInfo.BaseName)
                };
        }

        /// <summary>
        /// Appends a clause keeping only prirefs whose index rows fall in the current dataset
        /// range, with the access fragment appended inside the same subquery.
        /// </summary>
        private void AddDatasetLimits(IPelnemexDatabaseInfo databaseInfo, StringBuilder searchString, IIndexInfo indexInfo, string columnName, string accessStatement, IIndexInfo remoteIndexInfo = null)
        {
            IDatasetInfo datasetInfo = databaseInfo.CurrentDatasetInfo;
            // Without a current dataset the range is 1 to int.MaxValue, so every positive priref
            // passes.
            int lowerLimit = datasetInfo == null ? 1 : datasetInfo.LowerLimit;
            int upperLimit = datasetInfo == null ? int.MaxValue : datasetInfo.UpperLimit;

            // Limits are formatted in as integers rather than parameters; with a remote index the
            // outer priref is qualified with the remote table, and columnName picks which column
            // of the local index the subquery returns.
            searchString.AppendFormat(" and {0}priref in (select {1} from {2} where {2}.priref >= {3} and {2}.priref <= {4}{5})",
                remoteIndexInfo != null ? Name(remoteIndexInfo.TableName) + "." : string.Empty, columnName, Name(indexInfo.TableName), lowerLimit, upperLimit, accessStatement);
        }


        /// <summary>
        /// Adds a language filter on the given table only for a non-empty language; the matching
        /// parameter is added only when SetParameters sees a non-blank one.
        /// </summary>
        private void AddLanguage(StringBuilder searchString, string tableName, string language)
        {
            if (!string.IsNullOrEmpty(language))
            {
                searchString.AppendFormat(string.Format(" and {0}.language  = {1}", Name(tableName), Param(LanguageParameter)));
            }
        }

        /// <summary>
        /// The domain argument is not used here; the value comes from the domain placeholder that
        /// SetParameters fills.
        /// </summary>
        private void AddDomain(StringBuilder searchString, string domain)
        {
            searchString.Append(string.Format(" and domain = {0}", Param(DomainParameter)));
        }

        /// <summary>
        /// Free-text indexes go through the word list scan; every other logical key type uses the
        /// plain index scan.
        /// </summary>
        public IScanResult ScanLocalIndex(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int startFrom, int limit, string language, string domainName)
        {
            IndexType indexType = indexInfo.LogicalKeyType;
            if (indexType == IndexType.FreeText)
            {
                return FreeTextScan(fieldInfo, indexInfo, searchValue, startFrom, limit, language);
            }
            return IndexScan(fieldInfo, indexInfo, searchValue, startFrom, limit, language, domainName);
        }

        /// <summary>
        /// Returns up to limit distinct display term and priref pairs of a local index, starting at
        /// or after searchValue and shifted by startFrom.
        /// </summary>
        private ScanResult IndexScan(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int startFrom, int limit, string language, string domainName)
        {
            // An explicit domainName wins over the field's link domain.
            string domainN = !string.IsNullOrEmpty(domainName) ? domainName : fieldInfo.LinkDomainName;
            using (PelnemexSqlStatement pelnemexSqlStatement = new PelnemexSqlStatement())
            {
                StringBuilder queryString = new StringBuilder();
                // The access fragment is built once and reused in all three queries; its
                // parameters sit in pelnemexSqlStatement.ParameterList, which SetParameters copies
                // onto the command each time.
                string accessStatement = GenerateAccessStatement(fieldInfo.DatabaseInfo, User, pelnemexSqlStatement);
                queryString.AppendFormat("select top({0}) displayterm, priref from {1} where term >= {2}", limit, Name(indexInfo.TableName), Param(TermParameter));
                AddLanguage(queryString, indexInfo.TableName, language);
                if (!string.IsNullOrEmpty(indexInfo.DomainNameTag))
                {
                    AddDomain(queryString, domainN);
                }
                AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, "priref", accessStatement);
                queryString.Append(" order by displayterm");
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    // First pass: from the terms at or after searchValue, GetStartKey picks the
                    // startFrom-th display term, or the first when startFrom is below 1.
                    string startKey = GetStartKey(command, queryString, searchValue, language, domainN, startFrom, pelnemexSqlStatement.ParameterList);
                    // A negative startFrom asks for the page before the start key, so the key is
                    // moved back by up to limit distinct terms.
                    if (startFrom < 0)
                    {
                        queryString.Clear();
                        queryString.AppendFormat("with CTE_0 as (select distinct displayterm from {0} where term < {1}",
                            Name(indexInfo.TableName), Param(TermParameter));
                        AddLanguage(queryString, indexInfo.TableName, language);
                        if (!string.IsNullOrEmpty(indexInfo.DomainNameTag))
                        {
                            AddDomain(queryString, domainN);
                        }
                        AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, "priref", accessStatement);
                        queryString.AppendFormat(") select top {0} displayterm from CTE_0 order by displayterm desc", limit);
                        // The backward query lists terms below the current start key in descending
                        // order; ReadBackwards keeps the last, i.e. the lowest, of them, or the
                        // old key if there are none.
                        startKey = ReadBackwards(command, queryString, startKey, language, domainN, pelnemexSqlStatement.ParameterList);
                    }
                    // When no start key was found the list stays empty and no page query runs.
                    ScanKeyList scanKeyList = new ScanKeyList();
                    if (startKey != null)
                    {
                        queryString.Clear();
                        queryString.AppendFormat("with CTE_0 as (select distinct displayterm, priref from {0} where term >= {1}", Name(indexInfo.TableName), Param(TermParameter));
                        AddLanguage(queryString, indexInfo.TableName, language);
                        if (!string.IsNullOrEmpty(indexInfo.DomainNameTag))
                        {
                            AddDomain(queryString, domainN);
                        }
                        AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, "priref", accessStatement);
                        queryString.AppendFormat(") select top {0} displayterm, priref from CTE_0 order by displayterm", limit);
                        command.CommandText = queryString.ToString();
                        // Parameters are cleared and rebuilt here because the same command served
                        // the earlier queries with other term values.
                        SetParameters(command, startKey, language, domainN, pelnemexSqlStatement.ParameterList);

                        using (IDataReader rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                string key = rdr.GetString(0);
                                int priref = rdr.GetInt32(1);
                                scanKeyList.Add(new ScanKey(priref, key));
                            }
                        }
                    }
                    // Forward and Backward come from ScanPossible on the last and first keys, as 1
                    // when terms exist beyond them and 0 otherwise; an empty list passes null
                    // keys, giving 0.
                    return new ScanResult()
                    {
                        Hits = scanKeyList.Count,
                        KeyList = scanKeyList,
                        Forward = ScanPossible(indexInfo, scanKeyList.LastKey, language, domainN, '>', pelnemexSqlStatement),
                        Backward = ScanPossible(indexInfo, scanKeyList.FirstKey, language, domainN, '<', pelnemexSqlStatement)

                    };

                }
            }
        }


        /// <summary>
        /// Runs a descending query and returns the display term of its final row, so with limit 3
        /// and earlier terms e, f, g, h the rows h, g, f are read and f is returned.
        /// </summary>
        private string ReadBackwards(IDbCommand command, StringBuilder statement, string key, string language, string domain, Dictionary<string, ISearchParameter> parameterList)
        {
            command.CommandText = statement.ToString();
            SetParameters(command, key, language, domain, parameterList);
            using (IDataReader rdr = command.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // Each row overwrites the key, so only the last row read survives; with no
                    // rows the incoming key is returned unchanged.
                    key = rdr.GetString(0);
                }
            }
            return key;
        }

        /// <summary>
        /// Rebuilds every command parameter for one query: the term value, the language only when
        /// not blank, the domain always, and all collected access parameters.
        /// </summary>
        private void SetParameters(IDbCommand command, string key, string language, string domain, Dictionary<string, ISearchParameter> parameterList)
        {
            // Clearing first lets one command be reused across the start, backward and page
            // queries without duplicate parameter names.
            command.Parameters.Clear();
            command.Parameters.Add(Parameter(TermParameter, key));
            if (!string.IsNullOrWhiteSpace(language))
            {
                command.Parameters.Add(Parameter(LanguageParameter, language));
            }
            // The domain is added even when null or when the statement has no domain placeholder,
            // as in free-text scans.
            command.Parameters.Add(Parameter(DomainParameter, domain));
            if (parameterList != null)
            {
                foreach (string parameter in parameterList.Keys)
                {
                    ISearchParameter searchParameter = parameterList[parameter];
                    command.Parameters.Add(Parameter(parameter, searchParameter.Value));
                }
            }
        }

        /// <summary>
        /// Picks the start key as the startFrom-th row of the forward query, 1-based; startFrom of
        /// 1 or less takes the first row, and too few rows leave the last row read.
        /// </summary>
        private string GetStartKey(IDbCommand command, StringBuilder statement, string searchValue, string language, string domain, int startFrom, Dictionary<string, ISearchParameter> parameterList)
        {
            command.CommandText = statement.ToString();
            SetParameters(command, searchValue, language, domain, parameterList);
            string startKey = null;
            // E.g. startFrom 3 over rows a, b, c, d: the counter goes 3, 2, 1 while a, b and c are
            // taken, then reading d finds 0 and stops, returning c.
            int forwardRuns = startFrom >= 1 ? startFrom : 1;
            using (IDataReader rdr = command.ExecuteReader())
            {
                // Read runs before the counter test, so one row past the chosen one is fetched and
                // discarded; with no rows startKey stays null.
                while (rdr.Read() && forwardRuns-- > 0)
                {
                    startKey = rdr.GetString(0);
                }
            }
            return startKey;
        }

        /// <summary>
        /// Scans a free-text index through the word list: words at or after searchValue are joined
        /// to the index table by word number and their distinct display terms paged like IndexScan.
        /// </summary>
        private ScanResult FreeTextScan(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int startFrom, int limit, string language)
        {
            using (PelnemexSqlStatement pelnemexSqlStatement = new PelnemexSqlStatement())
            {
                StringBuilder queryString = new StringBuilder();
                // The term comparison is on wordlist.term, and the language filter is applied to
                // the wordlist table, not the index table.
                queryString.AppendFormat("select distinct displayterm from wordlist inner join {0} on {0}.term = wordlist.wordnumber and wordlist.term >= {1}", Name(indexInfo.TableName), Param(TermParameter));
                AddLanguage(queryString, "wordlist", language);
                string accessStatement = GenerateAccessStatement(fieldInfo.DatabaseInfo, User, pelnemexSqlStatement);
                AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, "priref", accessStatement);
                queryString.Append(" order by displayterm");
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    // No domain is passed, so the domain placeholder is never used and the
                    // parameter is added with a null value.
                    string startKey = GetStartKey(command, queryString, searchValue, language, null, startFrom, pelnemexSqlStatement.ParameterList);
                    if (startFrom < 0)
                    {
                        queryString.Clear();
                        queryString.AppendFormat("with cte_0 as (select distinct displayterm from wordlist inner join {0} on {0}.term = wordlist.wordnumber and wordlist.term < {1}",
                            Name(indexInfo.TableName), Param(TermParameter));
                        AddLanguage(queryString, "wordlist", language);
                        AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, "priref", accessStatement);
                        queryString.AppendLine(")");
                        queryString.AppendFormat("select top {0} * from cte_0 order by displayterm desc", limit);
                        startKey = ReadBackwards(command, queryString, startKey, language, null, pelnemexSqlStatement.ParameterList);
                    }
                    ScanKeyList scanKeyList = new ScanKeyList();
                    if (startKey != null)
                    {
                        queryString.Clear();
                        queryString.AppendFormat("with CTE_1 as (select distinct displayterm from wordlist inner join {0} on {0}.term = wordlist.wordnumber and wordlist.term >= {1}",
                            Name(indexInfo.TableName), Param(TermParameter));
                        AddLanguage(queryString, "wordlist", language);
                        AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, "priref", accessStatement);
                        queryString.AppendLine(")");
                        queryString.AppendFormat("select top {0} displayterm from CTE_1 order by displayterm", limit);
                        command.CommandText = queryString.ToString();
                        SetParameters(command, startKey, language, null, pelnemexSqlStatement.ParameterList);

                        using (IDataReader rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Only display terms are selected here, so every key gets priref
                                // 0.
                                scanKeyList.Add(new ScanKey(0, rdr.GetString(0)));
                            }

                        }
                    }
                    return new ScanResult()
                    {
                        Hits = scanKeyList.Count,
                        KeyList = scanKeyList,
                        Forward = FreeTextScanPossible(indexInfo, scanKeyList.LastKey, language, '>', pelnemexSqlStatement),
                        Backward = FreeTextScanPossible(indexInfo, scanKeyList.FirstKey, language, '<', pelnemexSqlStatement)

                    };
                }
            }
        }

        /// <summary>
        /// Scans a linked field: display terms come from the linked database's index, joined where
        /// its priref equals the term stored in the local index.
        /// </summary>
        public IScanResult ScanRemoteIndex(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int startFrom, int limit, string language, string domainName)
        {
            IPelnemexDatabaseInfo remoteDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
            if (remoteDatabaseInfo == null)
            {
                throw new DatabaseInfoIsNullException();
            }
            IIndexInfo remoteIndexInfo = remoteDatabaseInfo.FindIndex(fieldInfo.LinkIndexTag);
            if (remoteIndexInfo == null)
            {
                throw new IndexInfoIsNullException(remoteDatabaseInfo.BaseName, fieldInfo.LinkIndexTag);
            }
            IPelnemexDatabaseInfo authenticationDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
            // The domain comes from domainName or the field's link domain, passed through
            // Format.Parse with "%".
            string domain = Format.Parse(!string.IsNullOrEmpty(domainName) ? domainName : fieldInfo.LinkDomainName, "%");
            // A domain ending in % is matched with like, any other with =.
            string Oper = !domain.EndsWith("%") ? "=" : "like";
            using (PelnemexSqlStatement pelnemexSqlStatement = new PelnemexSqlStatement())
            {
                StringBuilder queryString = new StringBuilder();
                string escapedTableName = Name(indexInfo.TableName);
                string escapedRemoteTableName = Name(remoteIndexInfo.TableName);
                // This first query has no distinct and no top, so GetStartKey counts every joined
                // row, duplicates included, when stepping to startFrom.
                queryString.Append(string.Format("select displayterm from {0}", escapedRemoteTableName));
                queryString.Append(string.Format(" inner join {0} on {1}.priref = {2}.term and {3}.term >= {4}",
                        escapedTableName, escapedRemoteTableName, escapedTableName, escapedRemoteTableName, Param(TermParameter)));
                if (!string.IsNullOrEmpty(domain))
                {
                    queryString.Append(string.Format(" and {0}.domain {1} {2}", escapedRemoteTableName, Oper, Param(DomainParameter)));
                }
                string accessStatement = GenerateAccessStatement(authenticationDatabaseInfo, User, pelnemexSqlStatement);
                // TermParameter is passed as the column name, so the dataset subquery returns that
                // column of the local index and compares it with the remote table's priref.
                AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, TermParameter, accessStatement, remoteIndexInfo);
                queryString.Append(" order by displayterm");
                using (IDbCommand command = CreateTransactionalCommand())
                {
                    string startKey = GetStartKey(command, queryString, searchValue, language, domain, startFrom, pelnemexSqlStatement.ParameterList);
                    // Unlike the local scans, a limit of 0 or less leaves out the top clause and
                    // returns every matching term.
                    string topClause = limit > 0 ? string.Format("top {0}", limit) : string.Empty;
                    if (startFrom < 0)
                    {
                        queryString.Clear();
                        queryString.AppendFormat("with cte_0 as (select distinct displayterm from {0} inner join {1} on {0}.priref = {1}.term and {0}.term < {2}",
                            Name(remoteIndexInfo.TableName), Name(indexInfo.TableName), Param(TermParameter));
                        // The backward query tests the raw domainName and link domain rather than
                        // the parsed domain used by the other two queries.
                        if (!string.IsNullOrEmpty(fieldInfo.LinkDomainName) || !string.IsNullOrEmpty(domainName))
                        {
                            queryString.Append(string.Format(" and {0}.domain {1} {2}", Name(remoteIndexInfo.TableName), Oper, Param(DomainParameter)));
                        }
                        AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, TermParameter, accessStatement, remoteIndexInfo);
                        queryString.AppendLine(")");
                        queryString.AppendFormat("select {0} * from cte_0 order by displayterm desc", topClause);
                        // ReadBackwards receives the parsed domain, which also fills the domain
                        // parameter of the backward query.
                        startKey = ReadBackwards(command, queryString, startKey, language, domain, pelnemexSqlStatement.ParameterList);
                    }
                    string foundKey = startKey;
                    ScanKeyList scanKeyList = new ScanKeyList();
                    if (foundKey != null)
                    {
                        queryString.Clear();
                        queryString.AppendFormat("with CTE_1 as (select distinct displayterm, {0}.priref from {0} inner join {1} on {0}.priref = {1}.term and {0}.term >= {2}",
                            Name(remoteIndexInfo.TableName), Name(indexInfo.TableName), Param(TermParameter));
                        if (!string.IsNullOrEmpty(domain))
                        {
                            queryString.Append(string.Format(" and {0}.domain {1} {2}", Name(remoteIndexInfo.TableName), Oper, Param(DomainParameter)));
                        }
                        AddDatasetLimits(fieldInfo.DatabaseInfo, queryString, indexInfo, TermParameter, accessStatement, remoteIndexInfo);
                        queryString.AppendLine(")");
                        queryString.Append(string.Format("select {0} displayterm, priref from CTE_1 order by displayterm", topClause));
                        command.CommandText = queryString.ToString();
                        SetParameters(command, startKey, language, domain, pelnemexSqlStatement.ParameterList);

                        using (IDataReader rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                string displayTerm = rdr.GetString(0);
                                int priref = rdr.GetInt32(1);
                                scanKeyList.Add(new ScanKey(priref, displayTerm));
                            }
                        }
                    }
                    // Runs on the linked database's info for the keys found, including when the
                    // list is empty.
                    GetNarrowers(remoteDatabaseInfo, scanKeyList);
                    return new ScanResult()
                    {
                        Hits = scanKeyList.Count,
                        KeyList = scanKeyList,
                        Forward = RemoteScanPossible(indexInfo, remoteIndexInfo, scanKeyList.LastKey, language, domain, '>', pelnemexSqlStatement),
                        Backward = RemoteScanPossible(indexInfo, remoteIndexInfo, scanKeyList.FirstKey, language, domain, '<', pelnemexSqlStatement)
                    };
                }
            }
        }

        /// <summary>
        /// Tells whether any index term lies strictly above ('&gt;') or below ('&lt;') the key, as
        /// 1 or 0; a null key gives 0 without a query.
        /// </summary>
        private int ScanPossible(IIndexInfo indexInfo, string key, string language, string domain, char direction, PelnemexSqlStatement pelnemexSqlStatement)
        {
            int possible = 0;
            if (key != null)
            {
                StringBuilder command = new StringBuilder();
                command.AppendFormat("select count(term) from {0} where {0}.term {1} {2}", Name(indexInfo.TableName),
                    direction, Param(TermParameter));
                AddLanguage(command, indexInfo.TableName, language);
                if (!string.IsNullOrEmpty(domain))
                {
                    command.AppendFormat(" and {0}.domain = {1}", Name(indexInfo.TableName), Param(DomainParameter));
                }
                // The access fragment is passed empty, so only language, domain and dataset limits
                // restrict this count.
                AddDatasetLimits(indexInfo.DatabaseInfo, command, indexInfo, "priref", string.Empty);
                // CountHits gets the statement builder and the key and filter values; any count
                // above zero is reduced to 1.
                possible = CountHits(command, key, language, domain, pelnemexSqlStatement) > 0 ? 1 : 0;
            }
            return possible;
        }
    }
}
