/*
 * Stores and removes index keys, the free-text word list, and pointer files (saved hit lists with
 * their header, hits, emails and access roles) in SQL tables for the database engine. Index keys
 * are matched by term, display term, domain, language and priref. The word list maps each term to
 * a word number, optionally through WordlistCache, and free-text index tables link those numbers
 * to prirefs. Pointer file readers fill PointerFile objects from headerColumns by reflection,
 * while the private writers and deleters share one caller-supplied command and overwrite its text
 * and parameters on each step. DeletePointerFileByNumber opens and finishes its own transaction
 * when none is active.
 */
namespace Pelnemex.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Pelnemex.Constants;
    using Pelnemex.Database;
    using Pelnemex.Exceptions;
    using Pelnemex.Interfaces;
    using Pelnemex.Record;
    using Pelnemex.Setup;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Text;
    using System.Linq;

    /// <summary>
    /// The database engine.
    /// </summary>
    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine
    {
        #region Methods

        /// <summary>
        /// Deletes an index text key from the database.
        /// </summary>
        /// <param name="keyInfo">Containing IKeyInfo object identifing the entry. </param>
        /// <returns>Amount of rows affected.</returns>
        protected int DeleteTextKey(KeyInfo keyInfo)
        {            
            IIndexInfo indexInfo = keyInfo.IndexInfo;

            // A key without index info raises DatabaseEngineNullException before any command is
            // created, so nothing is sent to the database.
            if (indexInfo == null)
            {
                throw new DatabaseEngineNullException();
            }

            using (IDbCommand command = CreateTransactionalCommand())
            {
                // Domain-aware indexes match on term, display term, domain, language and priref;
                // other indexes choose their comparison from LogicalKeyType in the switch below.
                if (indexInfo.HasDomain)
                {
                    // An empty or null key domain matches rows whose domain is either '' or NULL,
                    // so both stored forms of "no domain" are removed.
                    if (String.IsNullOrEmpty(keyInfo.Domain))
                    {
                        // An empty key language also matches NULL languages: Language "" yields
                        // "(language = <param> or language is null)", while Language "en" yields
                        // only "language = <param>". In this branch priref is written into the SQL
                        // text as a number.
                        string whereClause = string.Format(String.IsNullOrEmpty(keyInfo.Language) ? "(language = {0} or language is null)" : "language = {0}", Param(LanguageParameter));
                        // The SQL_Latin1_General_CP1_CS_AS collation makes term and display term
                        // comparisons case- and accent-sensitive, so a key "Paris" does not delete
                        // a row stored as "paris".
                        command.CommandText = string.Format("delete from {0} where term = {1} collate SQL_Latin1_General_CP1_CS_AS and displayterm = {2} collate SQL_Latin1_General_CP1_CS_AS and (domain = '' or domain is null) and {3} and priref={4}", Name(indexInfo.TableName), Param(TermParameter), Param(DisplayTermParameter), whereClause, keyInfo.Priref);
                        command.Parameters.Add(Parameter(TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
                        command.Parameters.Add(Parameter(DisplayTermParameter, indexInfo.TruncateKey(keyInfo.DisplayTerm)));
                        command.Parameters.Add(Parameter(LanguageParameter, keyInfo.Language));
                    }
                    else
                    {
                        // This branch applies the same case-sensitive match as the one above, but
                        // compares domain by equality and passes priref as a parameter. The "or
                        // language is null" part is added only when the key language is null or
                        // empty.
                        command.CommandText = "delete  from " + Name(indexInfo.TableName) + " where  (" + Name(TermParameter) + " = " + Param(TermParameter) + " collate SQL_Latin1_General_CP1_CS_AS and " + Name(DisplayTermParameter) + " = " + Param(DisplayTermParameter) + " collate SQL_Latin1_General_CP1_CS_AS and " + Name(DomainParameter) + " = " + Param(DomainParameter) + " and  (" + Name(LanguageParameter) + " = " + Param(LanguageParameter) + (String.IsNullOrEmpty(keyInfo.Language) ? " or " + Name(LanguageParameter) + " is  null" : String.Empty) + ") and " + Name("priref") + " = " + Param(PrirefParameter) + ")";
                        command.Parameters.Add(Parameter(TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
                        command.Parameters.Add(Parameter(DisplayTermParameter, indexInfo.TruncateKey(keyInfo.DisplayTerm)));
                        command.Parameters.Add(Parameter(DomainParameter, keyInfo.Domain));
                        command.Parameters.Add(Parameter(LanguageParameter, keyInfo.Language));
                        command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
                    }
                }
                else
                {
                    // Integer keys are compared numerically, Enum and Link keys by their raw term,
                    // and every other type by case-sensitive term plus display term.
                    switch (indexInfo.LogicalKeyType)
                    {
                        case IndexType.Integer:
                            command.CommandText = "delete  from " + Name(indexInfo.TableName) + " where  (" + Name(TermParameter) + " = " + Param(TermParameter) + " and " + Name("priref") + " = " + Param(PrirefParameter) + ")";
                            // The term is parsed as a decimal with the UsCultureInfo provider, so
                            // "1.5" means one and a half whatever the thread culture is. A
                            // non-numeric term makes Convert.ToDecimal throw a FormatException
                            // before the delete runs.
                            command.Parameters.Add(Parameter(TermParameter, Convert.ToDecimal(keyInfo.Term, UsCultureInfo)));
                            command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
                            break;

                        case IndexType.Enum:
                        case IndexType.Link:
                            command.CommandText = "delete  from " + Name(indexInfo.TableName) + " where  (" + Name(TermParameter) + " = " + Param(TermParameter) + " and " + Name("priref") + " = " + Param(PrirefParameter) + ")";
                            command.Parameters.Add(Parameter(TermParameter, keyInfo.Term));
                            command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
                            break;

                        default:
                            string operator1 = " = ";

                            // In SQL Server, = ignores trailing spaces while LIKE treats them as
                            // significant. A term such as "abc " therefore uses LIKE so that it
                            // does not also remove a row holding "abc".
                            if (Char.IsWhiteSpace(keyInfo.Term.Last()))
                            {
                                operator1 = " like ";
                            }

                            command.CommandText = "delete  from " + Name(indexInfo.TableName) + " where  (" + Name(TermParameter) + operator1 + Param(TermParameter) + " collate SQL_Latin1_General_CP1_CS_AS and " + Name(DisplayTermParameter) + " = " + Param(DisplayTermParameter) + " collate SQL_Latin1_General_CP1_CS_AS and " + Name("priref") + " = " + Param(PrirefParameter) + ")";
                            command.Parameters.Add(Parameter(TermParameter, keyInfo.Term));
                            command.Parameters.Add(Parameter(DisplayTermParameter, keyInfo.DisplayTerm));
                            command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
                            break;
                    }
                }

                // Returns the number of deleted rows. This is zero when no key matched, and no
                // exception is raised in that case.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete keys.
        /// </summary>
        /// <param name="indexInfo">Contains index info.</param>
        /// <param name="priref">Priref.</param>
        /// <returns>Count of deleted keys.</returns>
        private int DeleteKeys(IIndexInfo indexInfo, int priref)
        {
            // Removes every row of the index table for the record, whatever its term, language or
            // domain.
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("delete from {0} where priref = {1}", Name(indexInfo.TableName), Param(PrirefParameter));
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Add wordlist keys.
        /// </summary>
        /// <param name="indexInfo">Index info.</param>
        /// <param name="wordNumber">Word number.</param>
        /// <param name="priref">Priref</param>
        /// <returns>Number of keys added.</returns>
        private int AddFreeTextWord(IIndexInfo indexInfo, int wordNumber, int priref)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // A free-text index row holds only the word number, in its term column, and the
                // priref. GetFreeTextIndexKeys recovers the text by joining on
                // wordlist.wordnumber.
                command.CommandText = string.Format("insert into {0} (term, priref) values ({1}, {2})", Name(indexInfo.TableName), Param(WordNoParameter), Param(PrirefParameter));
                command.Parameters.Add(Parameter(WordNoParameter, wordNumber));
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete wordlist keys.
        /// </summary>
        /// <param name="indexInfo">Index info.</param>
        /// <param name="wordNumber">Word number.</param>
        /// <param name="priref">Priref</param>
        /// <returns>Number of keys deleted.</returns>
        private int DeleteFreeTextWord(IIndexInfo indexInfo, int wordNumber, int priref)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // Removes only the link between one word number and one record. The wordlist row
                // for that number stays in place.
                command.CommandText = "delete  from " + Name(indexInfo.TableName) + " where  (" + Name(TermParameter) + " = " + Param(TermParameter) + " and " + Name("priref") + " = " + Param(PrirefParameter) + ")"; 
                command.Parameters.Add(Parameter(TermParameter, wordNumber));
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Get wordlist keys.
        /// </summary>
        /// <param name="indexInfo">Index info.</param>
        /// <param name="priref">Priref.</param>
        /// <returns>List of wordlist keys.</returns>
        private ListOfKeys GetFreeTextIndexKeys(IIndexInfo indexInfo, int priref)
        {
            ListOfKeys keyList = new ListOfKeys();
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // Every returned key is stamped with the first tag of the index. First() throws
                // InvalidOperationException when IndexTags is empty.
                string tagText = indexInfo.IndexTags.First().Text;
                // The join turns each stored word number of the record back into its wordlist
                // display term and language.
                command.CommandText = string.Format("select wordlist.displayterm, wordlist.language, wordlist.wordnumber from wordlist inner join {0} ", Name(indexInfo.TableName)) +
                    string.Format("on {0}.term = wordlist.wordnumber where {1}.priref = {2}", Name(indexInfo.TableName), Name(indexInfo.TableName), Param(PrirefParameter));
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 (displayterm) becomes Data, column 1 (language, with NULL
                        // mapped to null) goes to the KeyInfo constructor, and column 2 becomes
                        // WordNumber. Occ is always 1.
                        KeyInfo keyInfo = new KeyInfo(indexInfo.DatabaseInfo, reader.IsDBNull(1) ? null : reader.GetString(1)) { IndexInfo = indexInfo, Tag = tagText, Occ = 1, Data = reader.GetString(0), WordNumber = reader.GetInt32(2), Priref = priref };
                        keyList.Add(keyInfo);
                    }
                }
            }
            return keyList;
        }

        /// <summary>
        /// Add wordlist entry.
        /// </summary>
        /// <param name="keyInfo">Keyinfo object containing the text,displayterm and language</param>
        /// <returns>Wordlist key.</returns>
        private int AddWord(KeyInfo keyInfo)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // The next word number is max(wordnumber) + 1, so a maximum of 41 gives 42. On an
                // empty table max returns DBNull and numbering starts at 1.
                command.CommandText = "select max(wordnumber) from wordlist";
                int wordno;
                object value = command.ExecuteScalar();
                if (value != DBNull.Value)
                {
                    wordno = Convert.ToInt32(value) + 1;
                }
                else
                {
                    wordno = 1;
                }

                // When the cache is in use, WordlistCache.AddWord receives the proposed number,
                // and the number it returns is the one inserted and returned.
                if (UseWordlistCache)
                {
                    wordno = WordlistCache.AddWord(keyInfo, wordno);
                }

                // addWordQuery uses seven parameters named "0" to "6": term, display term,
                // stripped term, the two Dmp values, language and word number. They are added in
                // the order its placeholders expect.
                command.CommandText = addWordQuery;
                command.Parameters.Add(Parameter("0", keyInfo.Term));
                command.Parameters.Add(Parameter("1", keyInfo.DisplayTerm));
                command.Parameters.Add(Parameter("2", keyInfo.StrippedTerm));
                command.Parameters.Add(Parameter("3", keyInfo.DmpPrimary));
                command.Parameters.Add(Parameter("4", keyInfo.DmpSecondary));
                command.Parameters.Add(Parameter("5", keyInfo.Language));
                command.Parameters.Add(Parameter("6", wordno));

                // A failing insert is rethrown with the term and word number added to the message,
                // and the original exception kept as the inner exception.
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("{0}; inserting word '{1}' with word number {2}", ex.Message, keyInfo.Term, wordno), ex);
                }

                return wordno;
            }
        }

        /// <summary>
        /// Finds a term in the wordList table for the current word number
        /// </summary>
        /// <param name="wordNumber">The word number.</param>
        /// <returns>The term, or an empty string.</returns>
        private string FindWordListTerm(int wordNumber)
        {
            using (IDbCommand command = CreateCommand())
            {
                // Built with CreateCommand, the query joins the engine's open transaction only
                // when UseTransactions is set. In that case it can read word rows that this engine
                // has inserted but not yet committed.
                if (UseTransactions)
                {
                    command.Transaction = transaction;
                }

                command.CommandText = "select " + Name(TermParameter) + " from " + Name("wordlist") + " where " + Name("wordnumber") + " = " + Param(WordNoParameter);
                command.Parameters.Add(Parameter(WordNoParameter, wordNumber));
                object value = command.ExecuteScalar();
                // With no matching row, ExecuteScalar returns null and the method returns an empty
                // string. A NULL term also ends up as "", because DBNull.ToString returns an empty
                // string.
                return value != null ? value.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Find word.
        /// </summary>
        /// <param name="keyInfo">Keyinfo object containing the term and language.</param>
        /// <returns>Word number.</returns>
        private int FindWord(KeyInfo keyInfo)
        {
            // -1 is the "not found" value used both by the cache lookup and by the database query
            // below.
            int wordno = -1;

            if (UseWordlistCache)
            {
                // A cache hit (any number of 0 or more) returns at once, without a database round
                // trip.
                if ((wordno = WordlistCache.FindWord(keyInfo)) >= 0)
                {
                    return wordno;
                }
            }

            using (IDbCommand command = CreateTransactionalCommand())
            {
                // Only a null language selects the query without a language condition. An
                // empty-string language still uses findWordQuery with "" as its parameter.
                if (keyInfo.Language == null)
                {
                    command.CommandText = findWordWithoutLanguageQuery;
                }
                else
                {
                    command.CommandText = findWordQuery;
                    command.Parameters.Add(Parameter(LanguageParameter, keyInfo.Language));
                }

                command.Parameters.Add(Parameter(TermParameter, keyInfo.Term));
                object value = command.ExecuteScalar();
                // When no row matches, ExecuteScalar returns null, which maps to -1.
                wordno = value == null ? -1 : Convert.ToInt32(value);

                if (wordno >= 0)
                {
                    // A word found in the database is recorded in WordlistCache, so a later
                    // FindWord for the same key can be answered from the cache when it is in use.
                    WordlistCache.AddWord(keyInfo, wordno);
                }

                return wordno;
            }
        }

        /// <summary>
        /// Clears the database indexes.
        /// </summary>
        /// <param name="databaseInfo">Contains database info.</param>
        private void ClearIndexes(IPelnemexDatabaseInfo databaseInfo)
        {
            foreach (IIndexInfo indexInfo in databaseInfo.IndexList)
            {
                // Word list indexes and the primary index are left alone, and so are indexes whose
                // table does not exist. For the rest, DeleteRowsForDataset removes only the rows
                // of the current dataset.
                if (!indexInfo.IsWordList && !indexInfo.IsPrimaryIndex)
                {
                    if (TableExists(indexInfo.TableName))
                    {
                        DeleteRowsForDataset(indexInfo.TableName, databaseInfo.CurrentDatasetInfo);
                    }
                }
            }
        }

        #endregion

        #region Pointer File

        /// <summary>
        /// Read a pointer file list.
        /// Pointer files are not read-only.
        /// </summary>
        /// <param name="databaseInfo">Contining database info object.</param>
        /// <param name="owner">Owner to search for. If multiple owners are defined, they can be separeted by comma (quote fragment for exact match).</param>
        /// <param name="sortField">Field to sort on.</param>
        /// <param name="sortsequence">Sort sequence.</param>
        /// <param name="startFrom"> Start read from.</param>
        /// <param name="limit"> Number pointerfiles to read.</param>
        /// <returns>List containing IPointerFile objects.</returns>
        public IList<IPointerFile> ReadPointerFileList(IPelnemexDatabaseInfo databaseInfo, string owner, PointerFileFieldNamesEnum sortField, SortSequenceEnum sortsequence, int startFrom = 1, int limit = 0)
        {
            List<IPointerFile> list = new List<IPointerFile>();
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // The filter text starts as " where" and ends with " and" after an owner filter.
                // It is spliced after the table name below, so with no owners the inner query
                // reads "... where pfnumber in (...)".
                StringBuilder sql = new StringBuilder(" where");
                string[] candidates = null;

                if (!string.IsNullOrEmpty(owner))
                {
                    // A quoted owner list is split on quote characters. For example, "a,b","c"
                    // gives the pieces a,b then , then c. The comma-only piece becomes empty after
                    // TrimStart and is skipped, which keeps a,b as one owner. An unquoted a,b
                    // splits on commas into a and b.
                    if (owner.StartsWith("\""))
                    {
                        candidates = owner.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        candidates = owner.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }

                if (candidates != null && candidates.Length > 0)
                {
                    int index = 0;
                    sql.Append("(");
                    foreach (string cand in candidates)
                    {
                        // Leading commas are stripped before TruncateValue runs. Empty results add
                        // no condition, but index still advances, so parameter suffixes can skip
                        // numbers, for example owner0 then owner2.
                        string candidate = TruncateValue(cand.TrimStart(new char[] { ',' }));
                        if (!string.IsNullOrEmpty(candidate))
                        {
                            if (index > 0)
                            {
                                sql.Append(" or ");
                            }

                            // TruncationUsed switches the comparison to LIKE, otherwise the owner
                            // must be equal. Each candidate gets its own parameter, named with its
                            // index as a suffix.
                            sql.AppendFormat("owner {0} {1}{2}", TruncationUsed ? "like" : "=", Param(OwnerParameter), index);
                            command.Parameters.Add(Parameter(OwnerParameter + index, candidate));
                        }

                        index++;
                    }

                    sql.Append(") and");
                }

                // With no current dataset, the priref window is 1 to int.MaxValue, which in
                // practice admits every hit.
                int lowerLimit = databaseInfo.CurrentDatasetInfo != null ? databaseInfo.CurrentDatasetInfo.LowerLimit : 1;
                int upperLimit = databaseInfo.CurrentDatasetInfo != null ? databaseInfo.CurrentDatasetInfo.UpperLimit : int.MaxValue;
                string hitlistTableName = Name(PointerFileHitListTableName(databaseInfo.BaseName));
                string pointerFileTableName = Name(PointerFileTableName(databaseInfo.BaseName));
                // Yields the pointer files that have at least one hit inside the dataset's priref
                // range.
                string hitlistItemsInPointerfile = string.Format("(select distinct pfnumber from {0} where priref >= {1} and priref <= {2})", hitlistTableName, lowerLimit, upperLimit);
                // Yields the pointer files that have no hits at all. These are kept even though no
                // priref can fall in the range.
                string pointerfilesWithNoHits = string.Format("(select pfnumber from {0} except select pfnumber from {1})", pointerFileTableName, hitlistTableName);
                // The union keeps a pointer file if it has a hit in range or no hits at all. With
                // range 1–1000, a file whose only hit is 1500 is excluded, while an empty file is
                // included.
                string pointerfileFilter = string.Format("({0}\n union \n{1})", hitlistItemsInPointerfile, pointerfilesWithNoHits);
                // The enum names of sortField and sortsequence are written into the ORDER BY
                // clause, the field name quoted through Name and the sequence as plain text.
                command.CommandText = string.Format("select * from {0} where pfnumber in\n", pointerFileTableName) +
                    string.Format("(select pfnumber from {0}{1} pfnumber in\n", pointerFileTableName, sql) +
                    string.Format("{0})\norder by {1} {2}", pointerfileFilter, Name(sortField.ToString()), sortsequence);
                using (IDataReader dataReader = command.ExecuteReader())
                {
                    // startFrom is 1-based and limit 0 means "no limit". With startFrom 3 and
                    // limit 2, rows 1 and 2 are skipped, rows 3 and 4 are returned, and reading
                    // stops there.
                    int index = 1;
                    int readed = 0;
                    while ((limit == 0 || readed < limit) && dataReader.Read())
                    {
                        if (index >= startFrom)
                        {
                            // Files in this list are built with the owner string that was passed
                            // in, whereas ReadPointerFiles and ReadPointerFile use User.
                            PointerFile pointerFile = new PointerFile(owner);
                            GetHeaderValues(dataReader, pointerFile);
                            list.Add(pointerFile);
                            readed++;
                        }

                        index++;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Search for pointer files.
        /// Pointer files are not read-only.
        /// </summary>
        /// <param name="databaseName">Database to search.</param>
        /// <param name="whereClause">Where clause, use SQL.</param>
        /// <param name="hits">Returns number of hits in total.</param>
        /// <param name="added">Returns number of entries added index (which is sequence number, not pfnumber).</param>
        /// <param name="startFrom"> Start read from.</param>
        /// <param name="limit">Maximum number of objects to read.</param>
        /// <returns>List containing objects found.</returns>
        public IList<IPointerFile> SearchPointerFiles(string databaseName, string whereClause, out int hits, out int added, int startFrom = 1, int limit = 0)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                // A blank clause gives an unfiltered select. Otherwise the text is placed into the
                // SQL verbatim after "where".
                string where = !string.IsNullOrWhiteSpace(whereClause) ? string.Format("where {0}", whereClause) : string.Empty;
                command.CommandText = string.Format("select * from {0}{1}", Name(PointerFileTableName(databaseName)), where);
                // hits receives the total number of matching rows, and added receives the number
                // actually returned.
                return ReadPointerFiles(command, out hits, out added, startFrom, limit);
            }
        }

        /// <summary>
        /// Search for pointer files.
        /// Pointer files are not read-only.
        /// </summary>        
        /// <param name="databaseName">Name of database.</param>
        /// <param name="column">Column to search.</param>
        /// <param name="value">Value to search with.</param>
        /// <param name="hits">Return parameter contains hits.</param>
        /// <param name="added">Return parameter contains number of items added.</param>
        /// <param name="startFrom"> Start read from.</param>
        /// <param name="limit">Maximum number of objects to read.</param>
        /// <returns>List containing objects found.</returns>
        public IList<IPointerFile> SearchPointerFiles(string databaseName, string column, string value, out int hits, out int added, int startFrom, int limit)
        {
            PelnemexSqlStatement statement = new PelnemexSqlStatement();
            using (IDbCommand command = CreateTransactionalCommand())
            {
                StringBuilder sql = new StringBuilder(string.Format("select * from {0}", Name(PointerFileTableName(databaseName))));
                if (!string.IsNullOrEmpty(column))
                {
                    // An unknown column raises ColumnDoesNotExistException before any query runs.
                    if (!ColumnExists(PointerFileTableName(databaseName), column))
                    {
                        throw new ColumnDoesNotExistException(column, databaseName);
                    }

                    // A value containing * or ? switches to LIKE, so "smith*" compares with like
                    // and "smith" with =. NextParameter collects the truncated value in
                    // statement.ParameterList, and the loop below copies it onto the command.
                    sql.AppendFormat(" where {0} {1} {2}", Name(column), (value.Contains("*") || value.Contains("?")) ? "like" : "=", NextParameter(TruncateValue(value), statement));
                }

                command.CommandText = sql.ToString();
                foreach (var p in statement.ParameterList)
                {
                    command.Parameters.Add(Parameter(p.Key, p.Value.Value));
                }

                return ReadPointerFiles(command, out hits, out added, startFrom, limit);
            }
        }

        /// <summary>
        /// Read pointer file list.
        /// Pointer files are not read-only.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="index">Starting point.</param>
        /// <param name="added">Number of items returned.</param>
        /// <param name="startFrom"> Start read from.</param>
        /// <param name="limit">Maximum number of objects to read.</param>
        /// <returns>List containing objects found.</returns>
        private IList<IPointerFile> ReadPointerFiles(IDbCommand command, out int index, out int added, int startFrom, int limit)
        {
            List<IPointerFile> list = new List<IPointerFile>();
            // Converts the 1-based startFrom into a 0-based row index. Any startFrom of 1 or less
            // starts at row 0.
            int firstIndex = startFrom > 1 ? startFrom - 1 : 0;
            using (IDataReader dataReader = command.ExecuteReader())
            {
                index = 0;
                added = 0;
                // Every row is read, even after limit is reached, so index ends as the total match
                // count. For 50 rows with startFrom 11 and limit 10, added is 10 and index is 50.
                while (dataReader.Read())
                {
                    if (index >= firstIndex)
                    {
                        if (limit == 0 || added < limit)
                        {
                            PointerFile pointerFile = new PointerFile(User);
                            GetHeaderValues(dataReader, pointerFile);
                            list.Add(pointerFile);
                            added++;
                        }
                    }

                    index++;
                }
            }

            return list;
        }

        /// <summary>
        /// Read a pointerfile from baseName and pfnumber.
        /// Pointer files returned are not read-only. So always close after using.
        /// </summary>
        /// <param name="databaseInfo">Databaseinfo object.</param>
        /// <param name="pfNumber">Pointer file number.</param>
        /// <param name="headerOnly">Set to false whether hitlist is required.</param>
        /// <param name="filterHits">Set to true whether pfnumbers not present in managed table should be filtered.</param>
        /// <returns>A pointer file object.</returns>
        public IPointerFile ReadPointerFile(IPelnemexDatabaseInfo databaseInfo, int pfNumber, bool headerOnly, bool filterHits = true)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                PointerFile pointerFile = null;

                // The pointer file number is written into the SQL text as an integer. When no row
                // matches, pointerFile stays null and null is returned.
                command.CommandText = string.Format("select * from {0} where pfnumber = {1}", Name(PointerFileTableName(databaseInfo.BaseName)), pfNumber);

                using (IDataReader dataReader = command.ExecuteReader())
                {
                    if (dataReader.Read())
                    {
                        pointerFile = new PointerFile(User);
                        GetHeaderValues(dataReader, pointerFile);
                    }
                }

                // The header reader is already disposed at this point, because the same command
                // and connection run the role, hit and email queries in turn, each replacing
                // CommandText. With a null pointerFile these helpers do nothing.
                if (!headerOnly)
                {
                    ReadRoles(command, databaseInfo.BaseName, pointerFile);
                    ReadHits(command, databaseInfo, pointerFile, filterHits);
                    ReadEmails(command, databaseInfo.BaseName, pointerFile);
                }

                return pointerFile;
            }
        }

        /// <summary>
        /// Read roles for pointer file.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="baseName">Database name.</param>
        /// <param name="pointerFile">Pointer file object.</param>
        private void ReadRoles(IDbCommand command, string baseName, IPointerFile pointerFile)
        {
            if (pointerFile != null)
            {
                command.CommandText = string.Format("select role, rights from {0} where pfnumber = {1}", Name(PointerFileAccessTableName(baseName)), pointerFile.Number);
                using (IDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // The stored integer rights value is cast directly to AccessType.
                        pointerFile.AccessList.Add(new AccessInfo(dataReader.GetString(0), (AccessType)dataReader.GetInt32(1)));
                    }
                }
            }
        }

        /// <summary>
        /// Read hits for pointer file, and metadata if supported.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="databaseInfo">Databaseinfo object.</param>
        /// <param name="pointerFile">Pointer file object.</param>
        /// <param name="filterHits">Whether hits should be filtered.</param>
        private void ReadHits(IDbCommand command, IPelnemexDatabaseInfo databaseInfo, IPointerFile pointerFile, bool filterHits)
        {
            if (pointerFile != null)
            {
                StringBuilder sql = new StringBuilder();
                // The metadata column is read only when SqlStructureVersion is V3 or later.
                bool hasMetaData = SqlStructureVersion >= SqlStructureVersionEnum.V3;

                sql.Append(string.Format("select priref{0} from {1} where pfnumber = {2}",
                                          hasMetaData ? ", metadata" : string.Empty,
                                          Name(PointerFileHitListTableName(databaseInfo.BaseName)),
                                          pointerFile.Number));

                // A named current dataset limits the hits to its LowerLimit–UpperLimit priref
                // range. CurrentDatasetInfo must be set whenever CurrentDataset is non-empty.
                if (!string.IsNullOrEmpty(databaseInfo.CurrentDataset))
                {
                    sql.Append(string.Format(" and (priref >= {0} and priref <= {1})", databaseInfo.CurrentDatasetInfo.LowerLimit, databaseInfo.CurrentDatasetInfo.UpperLimit));
                }

                if (filterHits)
                {
                    // With filterHits, only prirefs still present in the base table, which has the
                    // database's own name, are kept, so hits for deleted records drop out.
                    sql.Append(string.Format(" and priref in (select priref from {0})", Name(databaseInfo.BaseName)));
                }

                command.CommandText = sql.ToString();

                using (IDataReader dataReader = command.ExecuteReader())
                {
                    // Without metadata support, every hit receives this empty string as its
                    // metadata.
                    string metaData = string.Empty;
                    while (dataReader.Read())
                    {
                        int priref = dataReader.GetInt32(0);
                        if (hasMetaData)
                        {
                            metaData = dataReader.GetString(1);
                        }

                        pointerFile.HitList.Add(new PointerFileHit(priref, metaData));
                    }
                }

                if (pointerFile != null)
                {
                    // HitCount reflects the hits actually loaded, after the dataset range and the
                    // existence filter, not the number stored in the hit list table.
                    pointerFile.HitCount = pointerFile.HitList.Count;
                }
            }
        }

        /// <summary>
        /// Read emails for pointer file.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="pointerFile">Pointer file object.</param>
        private void ReadEmails(IDbCommand command, string databaseName, IPointerFile pointerFile)
        {
            if (pointerFile != null)
            {
                // One email address is read per row of the email table for this pointer file
                // number.
                command.CommandText = string.Format("select email from {0} where pfnumber = {1}", Name(PointerFileEmailTableName(databaseName)), pointerFile.Number);
                using (IDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        pointerFile.EmailList.Add(dataReader.GetString(0));
                    }
                }
            }
        }

        /// <summary>
        /// Write header columns
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="pointerFile">The pointer file.</param>
        private void WritePointerFileHeader(IDbCommand command, string databaseName, IPointerFile pointerFile)
        {
            // Columns and placeholders come from headerColumns in the same order. The parameter
            // names equal the column names, so SetHeaderParameters binds each value to its own
            // column.
            string columns = string.Join(", ", headerColumns.Select(c => c.Column));
            string values = string.Join(", ", headerColumns.Select(c => Param(c.Column)));
            command.CommandText = string.Format("insert into {0} ({1}) values ({2})", Name(PointerFileTableName(databaseName)), columns, values);
            SetHeaderParameters(command, pointerFile);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Update header columns
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="pointerFile">The pointer file.</param>
        private void UpdatePointerFileHeader(IDbCommand command, string databaseName, IPointerFile pointerFile)
        {
            string setColumns = string.Join(", ", headerColumns.Select(c => string.Format("{0} = {1}", c.Column, Param(c.Column))));
            // Every header column is rewritten from the object. The row is selected by
            // pointerFile.Number, which is written into the text.
            command.CommandText = string.Format("update {0} set {1} where pfnumber = {2}", Name(PointerFileTableName(databaseName)), setColumns, pointerFile.Number);
            SetHeaderParameters(command, pointerFile);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets header parameters
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="pointerFile">The pointer file.</param>
        private void SetHeaderParameters(IDbCommand command, IPointerFile pointerFile)
        {
            Type type = pointerFile.GetType();
            // Parameters are cleared first, because the shared command may still carry parameters
            // from an earlier statement.
            command.Parameters.Clear();
            foreach (var column in headerColumns.Select(c => new { c.Column, c.Property }))
            {
                // Each value is read by reflection from the property named in headerColumns. A
                // property name missing on the runtime type makes GetProperty return null, and the
                // call then throws.
                object value = type.GetProperty(column.Property).GetValue(pointerFile, null);
                command.Parameters.Add(Parameter(column.Column, value));
            }
        }

        /// <summary>
        /// Get the column values and store in pointer file.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="pointerFile">The point file object.</param>
        private void GetHeaderValues(IDataReader reader, IPointerFile pointerFile)
        {
            Type type = pointerFile.GetType();
            foreach (var column in headerColumns.Select(c => new { c.Column, c.Property, c.CopyFrom }))
            {
                // The creation column is not read when SqlStructureVersion is below V2, so that
                // property keeps its current value.
                if (column.Column == CreationParameter && SqlStructureVersion < SqlStructureVersionEnum.V2)
                {
                    continue;
                }

                PropertyInfo prop = type.GetProperty(column.Property);
                object value = reader[column.Column];
                // When a column is NULL and a CopyFrom column is defined, the value is taken from
                // that other column instead.
                if (value == DBNull.Value && !String.IsNullOrEmpty(column.CopyFrom))
                {
                    value = reader[column.CopyFrom];
                }

                // A value that is still DBNull becomes null. Any other value is assigned without
                // conversion, so the property type must accept the reader's type.
                prop.SetValue(pointerFile, value == DBNull.Value ? null : value, null);
            }
        }

        /// <summary>
        /// Write pointer file hit list.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="pointerFile">Pointer file object.</param>
        private void WritePointerFileHitList(IDbCommand command, string databaseName, IPointerFile pointerFile)
        {
            // From V3 onward, each hit row also stores its metadata.
            bool hasMetaData = SqlStructureVersion >= SqlStructureVersionEnum.V3;
            string extraColumns = hasMetaData ? ", metadata" : string.Empty;
            List<string> values = new List<string>();

            foreach (IPointerFileHit hit in pointerFile.HitList)
            {
                if (hasMetaData)
                {
                    // In metadata mode the parameters are cleared at the start of each batch,
                    // because each batch's placeholders restart at metadata0.
                    if (values.Count == 0)
                    {
                        command.Parameters.Clear();
                    }

                    string metadataParameter = "metadata" + values.Count;
                    // Metadata XML is saved without formatting, and a null value is saved as an
                    // empty string.
                    string metadata = hit.MetaData != null ? hit.MetaData.ToString(SaveOptions.DisableFormatting) : string.Empty;
                    command.Parameters.Add(Parameter(metadataParameter, metadata));
                    // pfnumber and priref are written into the VALUES text as numbers. Only the
                    // metadata is passed as a parameter.
                    values.Add(string.Format("({0},{1},{2})", pointerFile.Number, hit.Priref, Param(metadataParameter)));
                }
                else
                {
                    values.Add(string.Format("({0},{1})", pointerFile.Number, hit.Priref));
                }

                // Rows are inserted in batches of 1000, which is SQL Server's row limit for one
                // VALUES list. For 2500 hits, two inserts of 1000 run inside the loop and the
                // remaining 500 are inserted after it.
                if (values.Count == 1000)
                {
                    command.CommandText = string.Format("insert into {0} (pfnumber, priref{1}) values {2}", Name(PointerFileHitListTableName(databaseName)), extraColumns, string.Join(",", values));
                    command.ExecuteNonQuery();
                    values.Clear();
                }
            }

            // Inserts the remaining partial batch. An empty hit list sends no insert at all.
            if (values.Count > 0)
            {
                command.CommandText = string.Format("insert into {0} (pfnumber, priref{1}) values {2}", Name(PointerFileHitListTableName(databaseName)), extraColumns, string.Join(",", values));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Write pointerfile email list.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="pointerFile">Pointer file object.</param>
        private void WritePointerFileEmailList(IDbCommand command, string databaseName, IPointerFile pointerFile)
        {
            // One INSERT statement is reused, and its parameters are reset and executed once for
            // each email address.
            command.CommandText = string.Format("insert into {0} (pfnumber, email) values ({1}, {2})", Name(PointerFileEmailTableName(databaseName)), Param(PfnumberParameter), Param(EmailParameter));
            foreach (string email in pointerFile.EmailList)
            {
                command.Parameters.Clear();
                command.Parameters.Add(Parameter(PfnumberParameter, pointerFile.Number));
                command.Parameters.Add(Parameter(EmailParameter, email));
                
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Write pointerfile roles list.
        /// </summary>
        /// <param name="command">Command object.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="pointerFile">Pointer file object.</param>
        private void WritePointerFileAccessList(IDbCommand command, string databaseName, IPointerFile pointerFile)
        {
            // Each access entry becomes one row holding the pointer file number, role and rights.
            // The command text is set once and the parameters are renewed for every role.
            command.CommandText = string.Format("insert into {0} (pfnumber, role, rights) values ({1}, {2}, {3})", Name(PointerFileAccessTableName(databaseName)), Param(PfnumberParameter), Param(RoleParameter), Param(RightsParameter));
            foreach (IAccessInfo role in pointerFile.AccessList)
            {
                command.Parameters.Clear();
                command.Parameters.Add(Parameter(PfnumberParameter, pointerFile.Number));
                command.Parameters.Add(Parameter(RoleParameter, role.Role));
                command.Parameters.Add(Parameter(RightsParameter, role.Rights));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete pointer file.
        /// </summary>
        /// <param name="databaseName">Database name</param>
        /// <param name="pfNumber">Pointer file number.</param>
        public void DeletePointerFileByNumber(string databaseName, int pfNumber) 
        {
            bool startTransaction = false;
            using (IDbCommand command = CreateCommand())
            {
                try
                {
                    // If no transaction is active, this method opens one and owns it: it commits
                    // on success and rolls back on failure. If a transaction is already active, it
                    // joins that one and leaves commit or rollback to the caller.
                    if (transaction == null)
                    {
                        this.BeginTransaction();
                        startTransaction = true;
                    }

                    // The command is attached to the transaction only when UseTransactions is set.
                    if (UseTransactions)
                    {
                        command.Transaction = transaction;
                    }

                    // The header row is deleted first, then the hit, email and access rows, all
                    // through the same command. When this method owns the transaction, a failure
                    // partway rolls back all four deletes.
                    command.CommandText = string.Format("delete from {0} where pfnumber = {1}", Name(PointerFileTableName(databaseName)), pfNumber);
                    command.ExecuteNonQuery();
                    ClearPointerFileHitList(command, databaseName, pfNumber);
                    ClearPointerEmailList(command, databaseName, pfNumber);
                    ClearPointerFileAccessList(command, databaseName, pfNumber);
                    if (startTransaction)
                    {
                        this.Commit();
                    }
                }
                catch (Exception)
                {
                    if (startTransaction)
                    {
                        this.RollBack();
                    }

                    // A bare throw rethrows the original exception with its stack trace unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Delete pointerfile hit list.
        /// </summary>
        /// <param name="command">Command object.</param><param name="databaseName">The name of the database</param>
        /// <param name="pfNumber">Pointer file number.</param>
        /// <returns>Amount of rows affected.</returns>
        private int ClearPointerFileHitList(IDbCommand command, string databaseName, int pfNumber)
        {
            return ClearPointerFileTable(command, PointerFileHitListTableName(databaseName), pfNumber);
        }

        /// <summary>
        /// Delete pointer file email list.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="pfNumber">The pointer file.</param>
        /// <returns>Amount of rows affected.</returns>
        private int ClearPointerEmailList(IDbCommand command, string databaseName, int pfNumber)
        {
            return ClearPointerFileTable(command, PointerFileEmailTableName(databaseName), pfNumber);
        }

        /// <summary>
        /// Delete pointer file access list.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="pfNumber">The pointer file.</param>
        /// <returns>Amount of rows affected.</returns>
        private int ClearPointerFileAccessList(IDbCommand command, string databaseName, int pfNumber)
        {
            return ClearPointerFileTable(command, PointerFileAccessTableName(databaseName), pfNumber);
        }

        /// <summary>
        /// Delete lists from a given table.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="table">The table name.</param>
        /// <param name="pfNumber">The pointer file.</param>
        /// <returns>Amount of rows affected.</returns>
        private int ClearPointerFileTable(IDbCommand command, string table, int pfNumber)
        {
            // The three detail tables share this delete by pointer file number. It returns the
            // number of rows removed, which is zero when there were none.
            command.CommandText = string.Format("delete from {0} where pfnumber = {1}", Name(table), pfNumber);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Whether the the pointer file specified exists.
        /// </summary>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="pfNumber">The pointer file number.</param>
        /// <returns>True whether pointerfile exists in database.</returns>
        public bool PointerFileExists(string databaseName, int pfNumber)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("select count(*) from {0} where pfnumber = {1}", Name(PointerFileTableName(databaseName)), pfNumber);
                // Any count other than zero means the pointer file number exists in the header
                // table.
                return Convert.ToInt32(command.ExecuteScalar()) != 0;
            }
        }

        /// <summary>
        /// Calculates next pointer file number.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="databaseName">The name of the database</param>
        /// <returns>The next pfnumber</returns>
        private int NewPointerFileNumber(IDbCommand command, string databaseName)
        {
            // The next number is max(pfnumber) + 1, so a maximum of 17 gives 18, and an empty
            // table gives 1. The query uses the caller's command and inserts nothing itself.
            command.CommandText = string.Format("select max(pfnumber) from {0}", Name(PointerFileTableName(databaseName)));
            object value = command.ExecuteScalar();
            return value != DBNull.Value ? Convert.ToInt32(value) + 1 : 1;
        }

        #endregion
    }
}
