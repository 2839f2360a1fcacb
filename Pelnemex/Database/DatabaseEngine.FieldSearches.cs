/*
 * Builds SQL text that selects record numbers (priref) for single field searches, one generator
 * per index kind (priref, text, alphanumeric, date, ISO date, integer, logical, free text and
 * linked fields). Search values are handed to NextParameter with the caller's statement, and the
 * placeholder it returns is what appears in the SQL. Linked searches first register a base term
 * set as a common table expression on that statement. They then grow the set through relation
 * tables, either one step or recursively, and finally pick records whose field index points into
 * the set. TruncateValue records in the shared TruncationUsed flag whether wildcards were seen,
 * and each generator reads that flag right after truncating to choose between like and the
 * operator's comparison.
 */
namespace Pelnemex.Database
{
    using Pelnemex.AddOn;
    using Pelnemex.Constants;
    using Pelnemex.Exceptions;
    using Pelnemex.Interfaces;
    using Pelnemex.Setup;
    using Pelnemex.Setup.Exceptions;
    using Pelnemex.Stemming;
    using Pelnemex.Xml;
    using Telrarex.Normalization;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine
    {
        #region Truncation

        /// <summary>
        /// Converts any search value to its string form and applies the same wildcard translation
        /// as the string overload, including setting TruncationUsed.
        /// </summary>
        private string TruncateValue(object token)
        {
            return TruncateValue(token.ToString());
        }

        /// <summary>
        /// Maps user wildcards to SQL like wildcards only when the token contains * or ?, so a
        /// plain token is returned unchanged and compared with the normal operator. For example
        /// "ab*c?%" becomes "ab%c_[%]": * turns into %, ? into _, and the literal % is bracketed so
        /// like treats it as an ordinary character.
        /// </summary>
        private string TruncateValue(string token)
        {
            // TruncationUsed is state shared across calls and is overwritten on every call, so
            // callers must read it before truncating another value.
            TruncationUsed = token.Contains("*") || token.Contains("?");

            if (TruncationUsed)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (char character in token)
                {
                    switch (character)
                    {
                        case '*':
                            stringBuilder.Append('%');
                            break;
                        case '?':
                            stringBuilder.Append('_');
                            break;
                        // These characters have special meaning inside a like pattern, so each is
                        // wrapped in brackets to match literally once the pattern is compared with
                        // like.
                        case '%':
                        case '_':
                        case '[':
                        case '^':
                            stringBuilder.AppendFormat("[{0}]", character);
                            break;
                        default:
                            stringBuilder.Append(character);
                            break;
                    }
                }
                return stringBuilder.ToString();
            }
            return token;
        }

        /// <summary>
        /// Free text patterns may end in a single trailing wildcard only. For example "foo**"
        /// becomes "foo%%", trailing % signs are stripped to "foo", and one "%" is added back to
        /// give "foo%". A leading wildcard is kept, so "*foo*" ends up as "%foo%".
        /// </summary>
        private string TruncateFreeTextValue(string token)
        {
            var val = TruncateValue(token);

            // can end only be terminated by a single wildcard
            if (TruncationUsed && val.EndsWith("%"))
            {
                // Checked before trimming, because the leading % must be restored after the
                // trailing ones are removed and any concatenator is trimmed.
                bool findAnywhere = val.StartsWith("%");

                // remove trailing wildcard
                val = val.TrimEnd(new[] { '%' });

                // if now ends on a term-concatenating character remove it
                val = FreeText.TrimConcatenators(val);

                // if originally contained %xxx% then retain it
                val = (findAnywhere ? "%" : string.Empty) + val + "%";
            }
            return val;
        }

        #endregion Truncation

        #region Search

        /// <summary>
        /// Selects every record number, limited to the inclusive LowerLimit to UpperLimit range
        /// when a current dataset is set, and otherwise to positive prirefs.
        /// </summary>
        private string GenerateAllSearch(IPelnemexDatabaseInfo databaseInfo)
        {

            if (databaseInfo.CurrentDatasetInfo != null)
            {
                return string.Format("select priref from {0} where priref between {1} and {2}",
                    Name(databaseInfo.BaseName),
                    databaseInfo.CurrentDatasetInfo.LowerLimit,
                    databaseInfo.CurrentDatasetInfo.UpperLimit);
            }
            return string.Format("select priref from {0} where priref > 0", Name(databaseInfo.BaseName));

        }

        /// <summary>
        /// Searches the base table's own priref column directly. Convert.ToInt64 throws if the
        /// value is not a whole number. Any operator other than Equals also adds priref &gt; 0, so
        /// a "smaller than" search cannot return zero or negative record numbers.
        /// </summary>
        private string GeneratePrirefSearch(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf)
        {
            SearchOperator op = searchLeaf.Operator;
            long priref = Convert.ToInt64(searchLeaf.Value, CultureInfo.InvariantCulture);

            return op == SearchOperator.Equals
                ? string.Format(CultureInfo.InvariantCulture, "select priref from {0} where priref = {1}", Name(databaseInfo.BaseName), priref)
                : string.Format(CultureInfo.InvariantCulture, "select priref from {0} where priref {1} {2} and priref > 0", Name(databaseInfo.BaseName), Sql.Compare(searchLeaf.Operator), priref);
        }

        /// <summary>
        /// The optional searchValue overrides the leaf's value, so a caller can search the same
        /// leaf with a substituted term. Phonetic searches compare metaphone keys instead of the
        /// term, and every other operator compares the term column, using like when wildcards were
        /// found.
        /// </summary>
        private string GenerateTextSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement, object searchValue = null)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.AppendFormat("select distinct priref from {0} where", Name(indexInfo.TableName));
            if (searchLeaf.Operator == SearchOperator.Phonetic)
            {
                sqlBuilder.Append(PhoneticSelectionStatement(searchValue ?? searchLeaf.Value, indexInfo.TableName, pelnemexSqlStatement));
            }
            else
            {
                var val = TruncateValue(searchValue ?? searchLeaf.Value);
                // TruncationUsed is read here, after TruncateValue on the line above has set it
                // for this value.
                sqlBuilder.Append(Column(indexInfo.TableName, TermParameter) +
                                  (TruncationUsed ? " like " : Sql.Compare(searchLeaf.Operator)) +
                                  NextParameter(val, pelnemexSqlStatement, indexInfo.LogicalKeySize));
            }

            // The language filter is appended last so it is joined with "and" after the term or
            // phonetic condition.
            sqlBuilder.Append(LanguageSelectionStatement(searchLeaf.TargetField.Language, indexInfo.TableName, pelnemexSqlStatement));

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Matches like GenerateTextSearch but against the display term column, and it has no
        /// phonetic branch, so a Phonetic operator is passed on to Sql.Compare.
        /// </summary>
        private string GenerateAlphaNumericSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.Append(string.Format("select distinct priref from {0} where ", Name(indexInfo.TableName)));

            var val = TruncateValue(searchLeaf.Value);
            sqlBuilder.Append(Column(indexInfo.TableName, DisplayTermParameter) +
                              (TruncationUsed ? " like " : Sql.Compare(searchLeaf.Operator)) +
                              NextParameter(val, pelnemexSqlStatement, indexInfo.LogicalKeySize));

            sqlBuilder.Append(LanguageSelectionStatement(searchLeaf.TargetField.Language, indexInfo.TableName, pelnemexSqlStatement));

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// A non-blank value is converted to an integer date key using the field of the index's
        /// first tag, then compared with the index term. A blank value instead selects records that
        /// have no row in the date index at all, meaning records with no date entered.
        /// </summary>
        private string GenerateDateSearch(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            if (!string.IsNullOrWhiteSpace(searchLeaf.Value.ToString()))
            {
                int searchValue = PelnemexDateKey(searchLeaf.Value, databaseInfo.FindFieldFromDictionary(indexInfo.IndexTags.First().Text));

                return string.Format("select priref from {0} where term {1} {2}", Name(indexInfo.TableName), Sql.Compare(searchLeaf.Operator), NextParameter(searchValue, pelnemexSqlStatement, 0));
            }
            return string.Format("select priref from {0} where priref not in (select priref from {1})", Name(databaseInfo.BaseName), Name(indexInfo.TableName));
        }

        /// <summary>
        /// IsoKey builds the key and reports through wildcards whether the value held wildcards, in
        /// which case like replaces the operator's comparison. This path does not use TruncateValue
        /// and leaves TruncationUsed untouched.
        /// </summary>
        private string GenerateIsoDateSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var wildcards = false;
            var stringSearchValue = searchLeaf.Value.ToString();
            string searchValue = IsoKey(indexInfo, stringSearchValue, out wildcards);
            return string.Format("select priref from {0} where term {1} {2}", Name(indexInfo.TableName), wildcards ? "like" : Sql.Compare(searchLeaf.Operator), NextParameter(searchValue, pelnemexSqlStatement, 0));
        }

        /// <summary>
        /// The value is passed to NextParameter as is, without truncation, so wildcards have no
        /// effect on integer indexes.
        /// </summary>
        private string GenerateIntegerSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var name = Name(indexInfo.TableName);
            return string.Format("select distinct priref from {0} where {1}.term {2} {3}",
                name, name, Sql.Compare(searchLeaf.Operator), NextParameter(searchLeaf.Value, pelnemexSqlStatement, 0));
        }

        /// <summary>
        /// Only "=" is accepted. A non-empty value returns every record that has a row in the
        /// logical index. An empty value returns positive base records minus those rows, using the
        /// engine's Except keyword, so it finds records where the flag is absent.
        /// </summary>
        private string GenerateLogicalSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo)
        {
            if (searchLeaf.Operator != SearchOperator.Equals)
            {
                throw new UnexpectedTokenException("=", searchLeaf.Operator.ToString());
            }

            return !string.IsNullOrEmpty(searchLeaf.Value.ToString())
                ? string.Format("select priref from {0}", Name(indexInfo.TableName))
                : string.Format("select priref from {0} where priref > 0 {1} select priref from {2}", Name(indexInfo.DatabaseInfo.BaseName), Except, Name(indexInfo.TableName));
        }

        /// <summary>
        /// Splits the value into tokens and builds one subquery per non-empty token, each joining
        /// the field index to wordlist through the word number. The subqueries are chained with
        /// intersect, so a record must match every token. For example "red car" gives two selects
        /// joined by intersect.
        /// </summary>
        private string GenerateFreeTextSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            var first = true;
            var tableName = Name(indexInfo.TableName);

            string[] searchTokenList = FreeText.GetSearchTokenList(searchLeaf.Value.ToString());
            if (searchTokenList.Count() > 0)
            {
                foreach (string token in searchTokenList)
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        // The first flag keeps intersect out of the front, so it only appears
                        // between subqueries, and empty tokens add neither a subquery nor an
                        // intersect.
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sqlBuilder.Append(" intersect ");
                        }
                        sqlBuilder.Append(string.Format("select distinct priref from {0} inner join wordlist on {0}.term = wordlist.wordnumber where ", tableName));
                        if (searchLeaf.Operator == SearchOperator.Phonetic)
                        {
                            sqlBuilder.Append(PhoneticSelectionStatement(token, "wordlist", pelnemexSqlStatement));
                        }
                        else
                        {
                            var val = FreeText.TrimConcatenators(TruncateFreeTextValue(token), "%");
                            // The word parameter is passed a size of 32, and TruncationUsed
                            // reflects the TruncateValue call made inside TruncateFreeTextValue.
                            sqlBuilder.Append(string.Format("wordlist.term {0} {1}", TruncationUsed ? "like" : Sql.Compare(searchLeaf.Operator), NextParameter(val, pelnemexSqlStatement, 32)));
                        }
                        // Language is checked on wordlist rows, not on the field index table.
                        sqlBuilder.Append(LanguageSelectionStatement(searchLeaf.TargetField.Language, "wordlist", pelnemexSqlStatement));
                    }
                }
            }
            else
            {
                // With no tokens the search returns base records that have no words indexed for
                // this field.
                sqlBuilder.Append(string.Format("select priref from {0} where priref not in (", Name(indexInfo.DatabaseInfo.BaseName)));
                sqlBuilder.Append(string.Format("select distinct priref from {0} inner join wordlist on {0}.term = wordlist.wordnumber)", tableName));
            }
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Chooses the SQL shape for a linked field by operator. Thesaurus operators expand the
        /// matched terms through relation tables. All five comparison operators share the equals
        /// path, which includes non-preferred and equivalent terms. Any other operator throws
        /// InvalidSearchOperatorException.
        /// </summary>
        private string GenerateLinkedSearch(
            ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IIndexInfo indexInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo, IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            switch (searchLeaf.Operator)
            {
                case SearchOperator.Phonetic:
                    return GeneratePhoneticLinkedSearch(searchLeaf, indexInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Generic:
                    return GenerateGenericSearchStatement(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Broader:
                    return GenerateBroaderSearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Narrower:
                    return GenerateNarrowerSearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.UsedFor:
                    return GenerateEquivalentSearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Related:
                    return GenerateRelatedSearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Pseudonym:
                    return GeneratePseudonymSearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Hierarchical:
                    return GenerateHierarchicalStatement(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                case SearchOperator.Equals:
                case SearchOperator.Greater:
                case SearchOperator.From:
                case SearchOperator.Smaller:
                case SearchOperator.To:
                    return GenerateEqualsLinkedSearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);

                default:
                    throw new InvalidSearchOperatorException(searchLeaf.Operator, searchLeaf.TargetField);
            }
        }
        
        /// <summary>
        /// Resolves a relation tag to the index table that holds it in three steps: a non-blank
        /// tag, then its field in the linked database dictionary, then the index on that field's
        /// LinkRefTag. A failure at any step throws a specific exception instead of returning null.
        /// </summary>
        private static string RelationTable(IPelnemexDatabaseInfo linkedDatabaseInfo, string relationTag)
        {
            if (string.IsNullOrWhiteSpace(relationTag))
            {
                throw new TagIsEmptyException(linkedDatabaseInfo, "relationTag");
            }
            IFieldInfo rfi = linkedDatabaseInfo.FindFieldFromDictionary(relationTag);
            if (rfi == null)
            {
                throw new FieldNotFoundException(relationTag, linkedDatabaseInfo.BaseName);
            }
            var relationLinkRefTag = rfi.LinkRefTag;
            IIndexInfo rii = linkedDatabaseInfo.FindIndex(relationLinkRefTag);
            if (rii == null)
            {
                throw new TagNotIndexedException(relationLinkRefTag, linkedDatabaseInfo);
            }
            return rii.TableName;
        }

        /// <summary>
        /// SQL union removes duplicates, so a priref present in both tables appears once.
        /// </summary>
        private string PrirefUnion(string table1, string table2)
        {
            return string.Format("select priref from {0} union select priref from {1}", Name(table1), Name(table2));
        }

        /// <summary>
        /// Selects records of table1 whose column, term by default, holds a priref from table2,
        /// typically a common table expression of linked term records.
        /// </summary>
        private string SelectPrirefsFromSet(string table1, string table2, string column = "term")
        {
            return string.Format("select priref from {0} where {1} in (select priref from {2})", Name(table1), column, Name(table2));
        }

        /// <summary>
        /// Same as SelectPrirefsFromSet, except set is inserted verbatim as SQL text instead of as
        /// a table name, so it can be an inline subquery.
        /// </summary>
        private string SelectPrirefsFromSetEx(string table, string set, string column = "term")
        {
            return string.Format("select priref from {0} where {1} in ({2})", Name(table), column, set);
        }

        private string GenerateEqualsLinkedSearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            // Truncation runs first even for date keys, so TruncationUsed is still set from the
            // raw value when the base set chooses its operator below.
            string searchValue = TruncateValue(searchLeaf.Value);
            string result;
            var logicalKeyType = linkedIndexInfo.LogicalKeyType;

            switch (logicalKeyType)
            {
                case IndexType.Date:
                    // Date and ISO date linked indexes store converted keys, so the raw value is
                    // replaced with the same key form the direct date searches use.
                    searchValue = PelnemexDateKey(searchLeaf.Value, linkedDatabaseInfo.FindFieldFromDictionary(linkedIndexInfo.IndexTags.First().Text)).ToString();
                    break;

                case IndexType.IsoDate:
                    searchValue = IsoKey(linkedIndexInfo, searchLeaf.Value.ToString());
                    break;
            }

            var set = LinkedSearchBaseSetIncludingNonPreferredAndEquivalents(searchLeaf, linkedDatabaseInfo, linkedIndexInfo, searchValue, pelnemexSqlStatement);
            // When the field's preferred index is the priref index, the record number itself is
            // compared instead of the term column.
            result = SelectPrirefsFromSetEx(fieldInfo.PreferredIndex.TableName, set, fieldInfo.PreferredIndex.IndexName == "priref" ? "priref" : TermParameter);

            return result;
        }

        /// <summary>
        /// Expands the matched linked terms by one relation step, without recursion. Set holds the
        /// matching terms, ce2 holds linked records whose relation field points at them, and ce3 is
        /// their union. The final select returns records whose field index references any term in
        /// ce3.
        /// </summary>
        private string GenerateFlatRelationSearch(
            ISearchOnFieldLeaf searchLeaf, string relationTag,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var searchValue = TruncateValue(searchLeaf.Value);
            var set = LinkedSearchBaseSet(searchLeaf, linkedIndexInfo, searchValue, pelnemexSqlStatement);
            var relatedTable = RelationTable(linkedDatabaseInfo, relationTag);
            // The expression is added first and its Sql filled afterwards, because the text needs
            // set.Name, and the order of Add calls decides the order of the expressions in the
            // statement.
            var ce2 = pelnemexSqlStatement.CommonTableExpressions.Add();
            ce2.Sql = string.Format("select priref from {0} where term in (select priref from {1})", Name(relatedTable), set.Name);
            var ce3 = pelnemexSqlStatement.CommonTableExpressions.Add(PrirefUnion(set.Name, ce2.Name));
            return SelectPrirefsFromSet(fieldInfo.PreferredIndex.TableName, ce3.Name, TermParameter);
        }

        private string GenerateRelatedSearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            // Related terms are resolved through the linked database's related tag and then
            // handled as a one-step relation.
            var relationTag = linkedDatabaseInfo.RelatedTag(fieldInfo.LinkIndexTag);
            return GenerateFlatRelationSearch(searchLeaf, relationTag, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);
        }

        private string GenerateEquivalentSearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            // Equivalent terms use the same one-step expansion as related terms, only through the
            // equivalent tag.
            var relationTag = linkedDatabaseInfo.EquivalentTag(fieldInfo.LinkIndexTag);
            return GenerateFlatRelationSearch(searchLeaf, relationTag, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, pelnemexSqlStatement);
        }

        /// <summary>
        /// Builds a chain of common table expressions. First come the matched terms plus records
        /// whose pseudonym-for relation points at them (ce4). Next, a recursive walk along the
        /// pseudonym tag starts from ce4 (ce5). The union of both goes into ce6, and the final
        /// select returns records whose field index references any term in ce6.
        /// </summary>
        private string GeneratePseudonymSearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var searchValue = TruncateValue(searchLeaf.Value);
            var set = LinkedSearchBaseSet(searchLeaf, linkedIndexInfo, searchValue, pelnemexSqlStatement);
            var relationTag = linkedDatabaseInfo.PseudonymForTag(fieldInfo.LinkIndexTag);
            var relatedTable = RelationTable(linkedDatabaseInfo, relationTag);
            var ce2 = pelnemexSqlStatement.CommonTableExpressions.Add();
            ce2.Sql = string.Format("select priref from {0} where term in (select priref from {1})", Name(relatedTable), set.Name);

            var ce4 = pelnemexSqlStatement.CommonTableExpressions.Add(PrirefUnion(set.Name, ce2.Name));

            // relationTag is reused here for a different tag, so RelationTable above has already
            // consumed the pseudonym-for value.
            relationTag = linkedDatabaseInfo.PseudonymTag(fieldInfo.LinkIndexTag);
            var ce5 = HierarchySet(ce4, linkedDatabaseInfo, relationTag, pelnemexSqlStatement.CommonTableExpressions);

            var ce6 = pelnemexSqlStatement.CommonTableExpressions.Add(PrirefUnion(ce4.Name, ce5.Name));
            return SelectPrirefsFromSet(fieldInfo.PreferredIndex.TableName, ce6.Name, TermParameter);
        }

        /// <summary>
        /// Registers the matched linked terms as a common table expression and returns it, so later
        /// expressions can refer to it by name. An index whose first tag is "%0" is searched on
        /// priref instead of term. A link domain, when set, adds a domain condition that uses like
        /// if the parsed domain contains %.
        /// </summary>
        private ICommonTableExpression LinkedSearchBaseSet(ISearchOnFieldLeaf searchLeaf, IIndexInfo linkedIndexInfo, string termParameter, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var domain = Format.Parse(searchLeaf.TargetField.FieldInfo.LinkDomainName, "%");
            var column = linkedIndexInfo.IndexTags.First().Text == "%0" ? "priref" : TermParameter;
            StringBuilder sqlBuilder = new StringBuilder();

            // Relies on TruncationUsed having been set by the caller's TruncateValue on this same
            // value.
            var op = TruncationUsed ? " like " : Sql.Compare(searchLeaf.Operator);
            sqlBuilder.Append(string.Format("select priref from {0} where {1} {2} {3}",
                Name(linkedIndexInfo.TableName), column, op, NextParameter(termParameter, pelnemexSqlStatement, 0)));

            if (!String.IsNullOrWhiteSpace(domain))
            {
                sqlBuilder.Append(string.Format(" and domain {0} {1}", domain.Contains("%") ? "like" : "=", NextParameter(domain, pelnemexSqlStatement, 0)));
            }

            sqlBuilder.Append(LanguageSelectionStatement(searchLeaf.TargetField.Language, linkedIndexInfo.TableName, pelnemexSqlStatement));

            var ce1 = pelnemexSqlStatement.CommonTableExpressions.Add(sqlBuilder.ToString());

            return ce1;
        }

        /// <summary>
        /// Produces the same condition as LinkedSearchBaseSet but returns it as plain SQL text
        /// instead of registering a common table expression, so it can be embedded inline.
        /// </summary>
        private string LinkedSearchBaseSetEx(ISearchOnFieldLeaf searchLeaf, IIndexInfo linkedIndexInfo, string termParameter, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var domain = Format.Parse(searchLeaf.TargetField.FieldInfo.LinkDomainName, "%");
            var column = linkedIndexInfo.IndexTags.First().Text == "%0" ? "priref" : TermParameter;
            StringBuilder sqlBuilder = new StringBuilder();

            var op = TruncationUsed ? " like " : Sql.Compare(searchLeaf.Operator);
            sqlBuilder.Append(string.Format("select priref from {0} where {1} {2} {3}",
                Name(linkedIndexInfo.TableName), column, op, NextParameter(termParameter, pelnemexSqlStatement, 0)));

            if (!String.IsNullOrWhiteSpace(domain))
            {
                sqlBuilder.Append(string.Format(" and domain {0} {1}", domain.Contains("%") ? "like" : "=", NextParameter(domain, pelnemexSqlStatement, 0)));
            }

            sqlBuilder.Append(LanguageSelectionStatement(searchLeaf.TargetField.Language, linkedIndexInfo.TableName, pelnemexSqlStatement));

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// The base search text is embedded up to three times: once alone and once inside each
        /// union for used-for and equivalent relations. NextParameter was called only once per
        /// value, so all copies share the same parameters. A relation is added only when its tag is
        /// not blank for the link tag.
        /// </summary>
        private string LinkedSearchBaseSetIncludingNonPreferredAndEquivalents(
            ISearchOnFieldLeaf searchLeaf, IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, string termParameter, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var search = LinkedSearchBaseSetEx(searchLeaf, linkedIndexInfo, termParameter, pelnemexSqlStatement);
            StringBuilder resultSql = new StringBuilder(search);
            var linkTag = searchLeaf.TargetField.FieldInfo.LinkIndexTag;

            var usedForTag = linkedDatabaseInfo.UsedForTag(linkTag);
            if (!String.IsNullOrWhiteSpace(usedForTag))
            {
                var table = RelationTable(linkedDatabaseInfo, usedForTag);
                resultSql.Append(string.Format("\n union\n select priref from {0} where term in ({1})", Name(table), search));
            }

            var equivalentTag = linkedDatabaseInfo.EquivalentTag(linkTag);
            if (!String.IsNullOrWhiteSpace(equivalentTag))
            {
                var table = RelationTable(linkedDatabaseInfo, equivalentTag);
                resultSql.Append(string.Format("\n union\n select priref from {0} where term in ({1})", Name(table), search));
            }

            return resultSql.ToString();
        }

        /// <summary>
        /// Builds a recursive common table expression. The anchor selects relation rows whose term
        /// is in termSet, and the recursive part adds rows whose term is a priref already
        /// collected. The walk therefore follows the relation transitively, level by level. The
        /// expression is added before its Sql is written because the recursive part refers to
        /// ce.Name.
        /// </summary>
        private ICommonTableExpression HierarchySet(ICommonTableExpression termSet, IPelnemexDatabaseInfo linkedDatabaseInfo, string relationTag, ICommonTableExpressionCollection commonTableExpressions)
        {
            var qt = RelationTable(linkedDatabaseInfo, relationTag);

            // Hierarchical recursive query
            ICommonTableExpression ce = commonTableExpressions.Add();
            ce.Sql = string.Format(
                "select priref from {0} where term in (select priref from {1}) \n union all\n" +
                "select {0}.priref from {0} inner join {2} on {2}.priref = {0}.term",
                Name(qt), termSet.Name, ce.Name);

            return ce;
        }

        /// <summary>
        /// Returns records whose field index references a term reached by walking relationTag from
        /// the matched terms. The matched terms are only a starting point, so unlike the generic
        /// search they are not added to the result.
        /// </summary>
        private string HierarchySearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo,
            string relationTag, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var searchValue = TruncateValue(searchLeaf.Value);
            var set = LinkedSearchBaseSet(searchLeaf, linkedIndexInfo, searchValue, pelnemexSqlStatement);

            var ce2 = HierarchySet(set, linkedDatabaseInfo, relationTag, pelnemexSqlStatement.CommonTableExpressions);

            return SelectPrirefsFromSet(fieldInfo.PreferredIndex.TableName, ce2.Name, TermParameter);
        }

        private string GenerateNarrowerSearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            // Narrower terms are reached through the broader tag: they are records whose broader
            // relation points at a matched term.
            var relationTag = linkedDatabaseInfo.BroaderTag(fieldInfo.LinkIndexTag);

            return HierarchySearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, relationTag, pelnemexSqlStatement);
        }

        private string GenerateBroaderSearch(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            // Broader terms are reached through the narrower tag, mirroring
            // GenerateNarrowerSearch.
            var relationTag = linkedDatabaseInfo.NarrowerTag(fieldInfo.LinkIndexTag);

            return HierarchySearch(searchLeaf, fieldInfo, linkedDatabaseInfo, linkedIndexInfo, relationTag, pelnemexSqlStatement);
        }

        /// <summary>
        /// Like a narrower search, but the matched terms themselves are added back through a union
        /// (ce7), so the result covers each term and everything below it.
        /// </summary>
        private string GenerateGenericSearchStatement(
            ISearchOnFieldLeaf searchLeaf,
            IFieldInfo fieldInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var searchValue = TruncateValue(searchLeaf.Value);
            var set = LinkedSearchBaseSet(searchLeaf, linkedIndexInfo, searchValue, pelnemexSqlStatement);
            var relationTag = linkedDatabaseInfo.BroaderTag(fieldInfo.LinkIndexTag);

            var ce6 = HierarchySet(set, linkedDatabaseInfo, relationTag, pelnemexSqlStatement.CommonTableExpressions);

            var ce7 = pelnemexSqlStatement.CommonTableExpressions.Add(PrirefUnion(set.Name, ce6.Name));
            return SelectPrirefsFromSet(fieldInfo.PreferredIndex.TableName, ce7.Name, TermParameter);
        }

        /// <summary>
        /// Compares double metaphone keys. The alternate key is tested only when it is not blank.
        /// The parentheses keep the "or" from binding with any "and" appended later, such as the
        /// language filter.
        /// </summary>
        private string PhoneticSelectionStatement(object key, string tableName, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            var dmp = new DoubleMetaphone(key.ToString());
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append('(');
            sqlBuilder.Append(string.Format("{0}.dmp_primary = {1}", Name(tableName), NextParameter(dmp.PrimaryKey, pelnemexSqlStatement, 0)));
            if (!string.IsNullOrWhiteSpace(dmp.AlternateKey))
                sqlBuilder.Append(string.Format(" or {0}.dmp_secondary = {1}", Name(tableName), NextParameter(dmp.AlternateKey, pelnemexSqlStatement, 0)));
            sqlBuilder.Append(')');

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// An empty or null language adds no filter. Otherwise a row matches if it has the
        /// requested language or none at all, either empty or null. The table name is used as given
        /// for the column qualifier.
        /// </summary>
        private string LanguageSelectionStatement(string language, string table, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            if (!string.IsNullOrEmpty(language))
            {
                return string.Format(" and ({0}.language = {1} or {0}.language = '' or {0}.language is null)", table, NextParameter(language, pelnemexSqlStatement, 0));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Joins the field index to the linked index through term = priref and applies the
        /// phonetic, language and optional domain conditions to the linked index rows. It returns
        /// prirefs from the field's own index.
        /// </summary>
        private string GeneratePhoneticLinkedSearch(ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IIndexInfo linkedIndexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendFormat("select {0}.priref from {0} inner join {1} on {0}.term = {1}.priref where ", Name(indexInfo.TableName), Name(linkedIndexInfo.TableName));
            sqlBuilder.Append(PhoneticSelectionStatement(searchLeaf.Value.ToString(), linkedIndexInfo.TableName, pelnemexSqlStatement));

            sqlBuilder.Append(LanguageSelectionStatement(searchLeaf.TargetField.Language, linkedIndexInfo.TableName, pelnemexSqlStatement));

            // The blank test uses the raw domain name, while the comparison below uses the parsed
            // value and switches to like when that value contains %.
            if (!string.IsNullOrWhiteSpace(searchLeaf.TargetField.FieldInfo.LinkDomainName))
            {
                var domain = Format.Parse(searchLeaf.TargetField.FieldInfo.LinkDomainName, "%");
                // possible truncation
                sqlBuilder.AppendFormat(" and {0}.domain {1} {2}", Name(linkedIndexInfo.TableName), domain.Contains("%") ? "like" : "=", NextParameter(domain, pelnemexSqlStatement, 0));
            }

            return sqlBuilder.ToString();
        }

        #endregion Search
    }
}
