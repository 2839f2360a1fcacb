/*
 * Builds the SQL text that searching and sorting run against index tables, and turns record fields
 * into index keys. A search leaf is routed by index type or link to a generator that returns
 * select text, and GenerateDatasetAndAccessStatement then wraps that text with a dataset priref
 * range and a record access filter. Sorting first lets the where-clause builder set each sort
 * field's SortTable and SortType; the join and order-by builders then read them. Key extraction
 * goes from each index tag through each occurrence to a per-type key builder. Commands come from a
 * shared connection that is opened on demand, and each command uses an external transaction if one
 * exists, else the engine's own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Pelnemex.Constants;
using System.Text.RegularExpressions;
using Pelnemex.AddOn;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Pelnemex.Xml;
using Telrarex.Normalization;

namespace Pelnemex.Database
{
	public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine, IDisposable
	{
		private string GenerateInternalLinkGenericStatement(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchTermParameter, IPelnemexSqlStatement pelnemexSqlStatement)
		{
			// The broader tag of the searched field is passed to HierarchySet together with the
			// CTE list collected so far in the statement.
			string archiveLevelNbr = databaseInfo.BroaderTag(fieldInfo.Tag);

			// LinkedSearchBaseSet builds the first CTE; HierarchySet builds a second one from it,
			// and PrirefUnion combines the two by name.
			ICommonTableExpression prirefs = LinkedSearchBaseSet(searchLeaf, indexInfo, searchTermParameter, pelnemexSqlStatement);
			ICommonTableExpression hierarchy = HierarchySet(prirefs, databaseInfo, archiveLevelNbr, pelnemexSqlStatement.CommonTableExpressions);

			return PrirefUnion(prirefs.Name, hierarchy.Name);
		}

		private string GenerateIndexedSearch(IPelnemexDatabaseInfo databaseInfo, ISearchOnFieldLeaf searchLeaf, IIndexInfo indexInfo, IPelnemexSqlStatement pelnemexSqlStatement)
		{
			// Each index type has its own generator, and only those types listed here can be
			// searched; any other type, such as the location ones, throws.
			switch (indexInfo.LogicalKeyType)
			{
				case IndexType.FreeText:
					return GenerateFreeTextSearch(searchLeaf, indexInfo, pelnemexSqlStatement);
				case IndexType.Text:
					return GenerateTextSearch(searchLeaf, indexInfo, pelnemexSqlStatement, null);
				case IndexType.DatePeriod:
					return GenerateDateSearch(databaseInfo, searchLeaf, indexInfo, pelnemexSqlStatement);
				case IndexType.Integer:
					return GenerateIntegerSearch(searchLeaf, indexInfo, pelnemexSqlStatement);
				case IndexType.IsoDate:
					return GenerateIsoDateSearch(searchLeaf, indexInfo, pelnemexSqlStatement);
				case IndexType.Logical:
					return GenerateLogicalSearch(searchLeaf, indexInfo);
				case IndexType.AlphaNumeric:
					return GenerateAlphaNumericSearch(searchLeaf, indexInfo, pelnemexSqlStatement);
				default:
					throw new Exception(string.Format("Invalid index type '{0}' ", indexInfo.LogicalKeyType));
			}
		}

		private string GenerateSequentialSearchStatement(IPelnemexDatabaseInfo databaseInfo, IFieldInfo fieldInfo, BooleanOperator? nodeOperator = null)
		{
			// Nohting to do here if the operator is NOT
			if (nodeOperator.HasValue && nodeOperator == BooleanOperator.NonBoolean)
			{
				// Only BooleanOperator.NonBoolean gives an empty statement; a null operator or any
				// other value falls through to the range query.
				return string.Empty;
			}

			// This can happen if some new dataset has been created
			if (string.IsNullOrWhiteSpace(databaseInfo.CurrentDataset))
			{
				// With no current dataset, every priref above zero in the base table counts as a
				// match.
				return string.Format("select priref from {0} where priref > 0", Name(databaseInfo.BaseName));
			}

			// The between bounds are inclusive, so with limits 1 and 5000 both record 1 and record
			// 5000 are included.
			return string.Format("select priref from {0} where priref between {1} and {2}", Name(databaseInfo.BaseName), databaseInfo.CurrentDatasetInfo.LowerLimit, databaseInfo.CurrentDatasetInfo.UpperLimit);
		}

		private string GenerateLinkedSearchStatement(ISearchOnFieldLeaf searchLeaf, IFieldInfo fieldInfo, IPelnemexSqlStatement pelnemexSqlStatement, BooleanOperator? nodeOperator = null, string alternateIndexTag = null)
		{
			IPelnemexDatabaseInfo origDatabaseInfo = fieldInfo.DatabaseInfo;
			string linkRefTag = fieldInfo.LinkRefTag;

			if (string.IsNullOrEmpty(linkRefTag))
			{
				// A linked field must name the tag that holds its link reference; without one, no
				// search can be built.
				throw new LinkRefTagNotFoundException(origDatabaseInfo, fieldInfo);
			}

			IIndexInfo linkTagIndex = origDatabaseInfo.FindIndex(linkRefTag);

			if (linkTagIndex == null)
			{
				// If the link-reference tag has no index in the source database, the search falls
				// back to every record in the current dataset instead of failing.
				return GenerateSequentialSearchStatement(origDatabaseInfo, fieldInfo, nodeOperator);
			}

			IPelnemexDatabaseInfo linkedDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
			// An alternate index tag, if given, takes the place of the field's own link index tag
			// for the lookup in the linked database.
			string index = !string.IsNullOrWhiteSpace(alternateIndexTag) ? alternateIndexTag : fieldInfo.LinkIndexTag;
			IIndexInfo indexInfo = linkedDatabaseInfo.FindIndex(index);

			if (indexInfo == null)
			{
				// Unlike a missing link-reference index, a missing index in the linked database
				// stops the search.
				throw new FieldNotIndexedException(index, linkedDatabaseInfo.BaseName);
			}

			return GenerateLinkedSearch(searchLeaf, fieldInfo, linkTagIndex, linkedDatabaseInfo, indexInfo, pelnemexSqlStatement);
		}

		private string Sequence(SortSequence sequence)
		{
			if (sequence != SortSequence.Ascending)
			{
				return "desc";
			}

			return "asc";
		}

		private string GenerateSortSequence(SortSequence sequence)
		{
			if (sequence != SortSequence.Ascending)
			{
				return "desc";
			}

			return "asc";
		}

		public IPrirefList ExecuteSortStatement(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree, IHitList hitList)
		{
			// With no sort fields, the hits are returned in priref order straight from the
			// hit-list table.
			string sortStatement = searchTree.SortFields.Count > 0 ? GenerateSortStatement(databaseInfo, searchTree.SortFields, hitList) 
																	: string.Format("select priref from {0} order by priref", hitList.TableName);

			PelnemexSqlStatement pelnemexSqlStatement = new PelnemexSqlStatement { Statement = sortStatement };

			PrirefList priRefs = new PrirefList();
			ExecuteSearchStatement(databaseInfo, pelnemexSqlStatement, priRefs);

			// A record with more keys in a sort index has a row for each: it keeps its first place
			PrirefList sorted = new PrirefList();
			// Distinct keeps each priref where it first appears, so a record's place comes from
			// its lowest-sorting key.
			sorted.AddRange(priRefs.Distinct());
			return sorted;
		}

		private string GenerateSortStatement(IPelnemexDatabaseInfo databaseInfo, ISortFieldList sortFields, IHitList hitlist)
		{
			// Assemble the base statement
			System.Text.StringBuilder statement = new System.Text.StringBuilder(string.Format("select {0}.priref from {1}", hitlist.TableName, hitlist.TableName));

			// Add joins
			statement.Append(GenerateJoins(databaseInfo, sortFields, hitlist));

			// If there are "where clauses", add them
			string whereClause = GenerateSortWhereClause(sortFields);
			
			// The where clause is built before the order-by list on purpose:
			// GenerateSortWhereClause stores SortTable and SortType on each sort field, and
			// GenerateSortFieldList reads them.
			if (!string.IsNullOrWhiteSpace(whereClause))
			{
				statement.Append(string.Format("\n where {0}", whereClause));
			}

			// And finally the sort statement itself
			statement.Append(string.Format("\n order by {0}", GenerateSortFieldList(sortFields)));

			return statement.ToString();
		}

		private string GenerateJoins(IPelnemexDatabaseInfo databaseInfo, ISortFieldList sortFields, IHitList hitlist)
		{
			System.Text.StringBuilder sql = new System.Text.StringBuilder();

			foreach (ISortField sortField in sortFields)
			{
				// Priref sort fields need no join, because the hit-list table already holds the
				// priref.
				if (!sortField.IsPriref)
				{
					if (sortField.IsLinkedField)
					{
						// Join the index we need to the Hitlist
						IFieldInfo fieldInfo = sortField.FieldInfo;
						// The link-reference index of the source database is joined to the hits by
						// priref. Its term column is then joined to the priref of the linked
						// database's index, so the sort can use terms from the linked record.
						IFieldInfo fieldInfo1 = databaseInfo.FindFieldFromDictionary(sortField.LinkRefTag);
						string index1 = Name(fieldInfo1.PreferredIndex.TableName);

						IFieldInfo fieldInfo2 = fieldInfo.LinkedDatabaseInfo.FindFieldFromDictionary(fieldInfo.LinkIndexTag);
						string index2 = Name(fieldInfo2.PreferredIndex.TableName);

						// Left joins keep hits that have no key in the sort index; those rows have
						// null sort terms.
						sql.Append(string.Format("\n left join {0} on {1}.priref = {2}.priref", index1, hitlist.TableName, index1));
						sql.Append(string.Format("\n left join {0} on {1}.term = {2}.priref", index2, index1, index2));
					}
					else
					{
						// Join the index we need to the Hitlist
						string index = Name(sortField.IndexInfo.TableName);
						sql.Append(string.Format("\n left join {0} on {1}.priref = {2}.priref", index, hitlist.TableName, index));

						if (sortField.IndexInfo.HasDomain)
						{
							// For an index with domains, the join uses only the keys stored with
							// an empty domain. Without this, a value would join once for each
							// domain it is stored under.
							sql.Append("\n and domain = ''");
						}
					}
				}
			}

			return sql.ToString();
		}

		private string GenerateSortFieldList(ISortFieldList sortFields)
		{
			System.Text.StringBuilder sql = new System.Text.StringBuilder();

			foreach (ISortField sortField in sortFields)
			{
				if (sql.Length > 0)
				{
					sql.Append(", ");
				}

				// There will be sort table only for indexed fields
				if (sortField.SortTable != null)
				{
					// Text and free-text indexes sort on their display term; the other supported
					// types sort on the stored term.
					switch (sortField.SortType)
					{
						case IndexType.Text:
						case IndexType.FreeText:
							sql.Append(string.Format("{0}.displayterm", sortField.SortTable));
							break;

						case IndexType.Integer:
						case IndexType.IsoDate:
						case IndexType.DatePeriod:
						case IndexType.AlphaNumeric:
							sql.Append(string.Format("{0}.term", sortField.SortTable));
							break;

						// Not implemented yet
						case IndexType.Logical:
						case IndexType.Location:
						case IndexType.LocateTop:
						case IndexType.LocateRight:
						case IndexType.LocateBottom:
						case IndexType.LocateNear:
						case IndexType.LocateInbox:
						default:
							// The message reports the field's preferred index type, which can
							// differ from SortType when the sort goes through a linked index.
							throw new ApiException(string.Format("Sorting on index type {0} is not supported (for field {1})", sortField.FieldInfo.PreferredIndex.LogicalKeyType, sortField.FieldInfo.Name));
					}
				}
				else
				{
					// A field without a sort table, such as priref, is sorted by its field name as
					// a column.
					sql.Append(sortField.FieldInfo.Name);
				}

				sql.Append(string.Format(" {0}", Sequence(sortField.SortSequence)));
			}

			return sql.ToString();
		}

		internal string GenerateAccessQuery(IPelnemexDatabaseInfo databaseInfo, string userName, IPelnemexSqlStatement pelnemexSqlStatement)
		{
			// Only database-level authorization produces a filter; for any other type this returns
			// null.
			if (databaseInfo.AuthorizationType == AuthorizationType.DataBase)
			{
				// This is a list of the groups the user is a member of
				List<string> searchParameters = new List<string>();

				if (Groups != null)
				{
					foreach (string group in Groups)
					{
						// Each group membership from the engine's Groups, and then the user name
						// itself, becomes a role to match.
						searchParameters.Add(group);
					}
				}

				// Add the username also
				if (!string.IsNullOrWhiteSpace(userName))
				{
					searchParameters.Add(userName);
				}

				System.Text.StringBuilder sql = new System.Text.StringBuilder();

				foreach (string parameter in searchParameters)
				{
					if (sql.Length > 0)
					{
						sql.Append(", ");
					}

					// Each role is passed as a statement parameter through NextParameter, and the
					// placeholders are joined into the in-list. For two groups and a user, the
					// list has three placeholders.
					sql.Append(NextParameter(parameter, pelnemexSqlStatement, 0));
				}

				string recordAccessTable = Name(databaseInfo.BaseName + "_record_access");

				if (databaseInfo.AuthorizationDefaultAccess == AccessType.Read)
				{
					// When default access is read, only records that grant one of these roles
					// rights above '0' remain.
					return string.Format("\n intersect \nselect priref from {0} where role in ({1}) and rights > '0'", recordAccessTable, sql);
				}

				// Otherwise the records that explicitly give these roles rights '0' are removed,
				// using the set operator held in the engine's Except member.
				return string.Format("\n {0} \nselect priref from {1} where role in ({2}) and rights = '0'", Except, recordAccessTable, sql);
			}

			return null;
		}

		private string GenerateDatasetQuery(IPelnemexDatabaseInfo databaseInfo, string datasetName, IPelnemexSqlStatement pelnemexSqlStatement)
		{
			// Get base table name
			string baseName = databaseInfo.BaseName;

			// No dataset is set, select all
			if (string.IsNullOrEmpty(datasetName))
			{
				// With no dataset and no journal, null is returned, so no dataset restriction is
				// added to the statement.
				if (databaseInfo.JournalType != JournalType.None)
				{
					return string.Format("select priref from {0} where priref > 0", Name(baseName));
				}
			}

			// Dataset is set, use lower and upper dataset limit
			else
			{
				IDatasetInfo datasetInfo = databaseInfo.CurrentDatasetInfo;
				// A named dataset always limits results to the current dataset's inclusive priref
				// range, whatever the journal type.
				return string.Format("select priref from {0} where priref between {1} and {2}", Name(baseName), datasetInfo.LowerLimit, datasetInfo.UpperLimit);
			}

			return null;
		}

		private string GenerateDatasetAndAccessStatement(IPelnemexDatabaseInfo databaseInfo, string statement, IPelnemexSqlStatement pelnemexSqlStatement)
		{
			string statementToExtend = statement;

			// Add dataset
			string datasetQuery = GenerateDatasetQuery(databaseInfo, databaseInfo.CurrentDataset, pelnemexSqlStatement);

			if (datasetQuery != null)
			{
				// Both sides are put in parentheses so the intersect applies to the whole search
				// statement and not only to its last select.
				statementToExtend = string.Format("({0})\n intersect \n({1})", statementToExtend, datasetQuery);
			}
			
			switch (databaseInfo.AuthorizationType)
			{
				case AuthorizationType.DataBase:
					// The access filter is added only when a default access is set and the engine
					// has a user; with an empty User, database authorization adds nothing.
					if (databaseInfo.AuthorizationDefaultAccess != AccessType.None && !string.IsNullOrEmpty(User))
					{
						string accessQuery = GenerateAccessQuery(databaseInfo, User, pelnemexSqlStatement);

						if (accessQuery != null)
						{
							statementToExtend = string.Format("({0}) {1}", statementToExtend, accessQuery);
						}
					}
					break;

				case AuthorizationType.Record:
				case AuthorizationType.Application:
					// Record-level and application-level authorization are rejected. Any other
					// authorization type leaves the statement as it is after the dataset step.
					throw new SearchException(string.Format("Unimplemented authorization type: '{0}'", databaseInfo.AuthorizationType));
			}
			return statementToExtend;
		}

		private string GenerateSortWhereClause(ISortFieldList sortFields)
		{
			System.Text.StringBuilder sql = new System.Text.StringBuilder();

			foreach (ISortField sortField in sortFields)
			{
				// We don't need tables for: Priref, LocationScore
				if (!sortField.IsPriref)
				{
					// Get sort tables
					if (sortField.IsLinkedField)
					{
						// Get the index in the linked database info that we will do the sort on
						IFieldInfo fieldInfo = sortField.FieldInfo;
						// For a linked field, the sort table and type come from the preferred
						// index of the linked database's link-index field, which matches the
						// second join in GenerateJoins.
						IFieldInfo fieldInfo1 = fieldInfo.LinkedDatabaseInfo.FindFieldFromDictionary(fieldInfo.LinkIndexTag);
						string index = Name(fieldInfo1.PreferredIndex.TableName);
						sortField.SortTable = index;
						sortField.SortType = fieldInfo1.PreferredIndex.LogicalKeyType;

						// Add domain additional data
						if (fieldInfo1.PreferredIndex.HasDomain && sortField.Domain != null)
						{
							if (sql.Length > 0)
							{
								sql.Append("\n and");
							}

							// Keys with no domain row still match through "is null", and single
							// quotes in the domain are doubled so the value stays one SQL string
							// literal.
							sql.Append(string.Format(" ({0}.domain = '{1}' or {2}.domain is null)", index, sortField.Domain.Replace("'", "''"), index));
						}

						// Add language additional data
						if (sortField.Language != null)
						{
							if (sql.Length > 0)
							{
								sql.Append("\n and");
							}

							// Rows with the requested language, with an empty language or with no
							// language row all remain, so a value without a translation still
							// sorts.
							sql.Append(string.Format(" ({0}.language = '{1}' or {2}.language = '' or {3}.language is null)", index, sortField.Language.Replace("'", "''"), index, index));
						}

					}
					else
					{
						// For a field that is not linked, the domain is not filtered here, because
						// GenerateJoins already limits the join to the empty domain.
						sortField.SortTable = Name(sortField.IndexInfo.TableName);
						sortField.SortType = sortField.IndexInfo.LogicalKeyType;

						// Add language additional data
						if (sortField.Language != null)
						{
							if (sql.Length > 0)
							{
								sql.Append("\n and");
							}

							sql.Append(string.Format(" ({0}.language = '{1}' or {2}.language = '' or {3}.language is null)", sortField.SortTable, sortField.Language.Replace("'", "''"), sortField.SortTable, sortField.SortTable));
						}
					}
				}
			}

			return sql.ToString();
		}

		public IPelnemexRecordList GetMetaData(IPelnemexDatabaseInfo databaseInfo, int startFrom, int limit, IList<string> requestedFieldsList, IRequestedFieldList filter1, IRequestedFieldList filter2)
		{
			// The counter numbers only the field and name pairs that pass the filters, starting at
			// 1. Pairs before startFrom are counted but not added.
			int counter = 1;
			PelnemexRecordList pelnemexRecordList = new PelnemexRecordList(PelnemexXmlType.FieldDefinitions);

			// Create records
			foreach (IFieldInfo fieldInfo in databaseInfo.FieldInfoCollection.Values)
			{
				// A field is checked against each requested name in turn, so a field that matches
				// two names is counted, and can be added, twice.
				foreach (string requestedFieldName in requestedFieldsList)
				{
					// See if this field name match the requested field name
					if (fieldInfo.InvariantName.Match(requestedFieldName, false))
					{
						// Is this field requested
						if (filter1.ReturnField(fieldInfo) || filter2.ReturnField(fieldInfo))
						{
							// Check if we should add this record (paging)
							if (startFrom < 1 || counter >= startFrom)
							{
								// Check limit
								if (limit < 1 || counter - startFrom < limit)
								{
									// The metadata record is bound to no database, so only the
									// values set by CreateFieldMetaData are in it.
									PelnemexRecord record = new PelnemexRecord((IPelnemexDatabaseInfo)null);
									CreateFieldMetaData(fieldInfo, record);
									pelnemexRecordList.AddRecord(record);
								}
							}

							counter++;
						}
					}
				}
			}

			// Add meta data
			pelnemexRecordList.StartFrom = startFrom;
			pelnemexRecordList.Limit = limit;

			return pelnemexRecordList;
		}

		private void CreateFieldMetaData(IFieldInfo fieldInfo, PelnemexRecord record)
		{
			// Add the different elements, with and without language tag

			// Create element for @tag
			record["tag"] = fieldInfo.Tag;

			// Loop the names
			foreach (ILanguageText nameLanguage in fieldInfo.TextList)
			{
				// Names and screen labels are written once for each language, under the same
				// element name with the language as qualifier.
				record[FieldNameElementName, nameLanguage.Language.ToString()] = nameLanguage.Text;
			}

			// Loop the screen label names
			foreach (ILanguageText screenLabelNameLanguage in fieldInfo.ScreenLabelTextList)
			{
				record[DisplayNameElementName, screenLabelNameLanguage.Language.ToString()] = screenLabelNameLanguage.Text;
			}

			record[LengthElementName] = fieldInfo.Length.ToString();

			// Check if the field is attached to a group
			if (!string.IsNullOrEmpty(fieldInfo.GroupName))
			{
				record[GroupElementName] = fieldInfo.GroupName;
			}

			record[RepeatedElementName] = fieldInfo.Repeated.ToString();
			record[IsLinkedElementName] = fieldInfo.IsLinked.ToString();

			// Check if field is an enumeration
			if (fieldInfo.IsEnumeration)
			{
				record[IsEnumerationElementName] = fieldInfo.IsEnumeration.ToString();

				// Loop the enumeration value list, one occurrence a value
				int occurrence = 1;
				// Enumeration values are numbered from occurrence 1 in list order, and each
				// value's translations are stored under that same occurrence.
				foreach (IEnumerationValueInfo enumerationValueInfo in fieldInfo.EnumerationValueList)
				{
					// Set the neutral name of the enumeration value
					record[EnumerationNeutralValueAttributeName, occurrence] = enumerationValueInfo.NeutralValue;

					// Loop the texts
					foreach (ILanguageText displayNameLanguage in enumerationValueInfo.TextList)
					{
						record[EnumerationValueElementName, occurrence, displayNameLanguage.Language.ToString()] = displayNameLanguage.Text;
					}
					occurrence++;
				}
			}

			// A field counts as indexed when it has a preferred index.
			record[IndexedElementName] = (fieldInfo.PreferredIndex != null).ToString();
		}

		private ListOfKeys GetRecordKeys(IPelnemexRecord record, IIndexInfo indexInfo)
		{
			ListOfKeys keyList = new ListOfKeys();

			foreach (IIndexTag indexTag in indexInfo.IndexTags)
			{
				// Keys from all tags of the index are collected into one list, in tag order.
				ProcessIndexTag(record, indexInfo, indexTag, keyList);
			}

			return keyList;
		}

		private void ProcessIndexTag(IPelnemexRecord record, IIndexInfo indexInfo, IIndexTag indexTag, ListOfKeys keyList)
		{
			// The tag text "%0" is indexed as the record's own priref, as one key with occurrence
			// 1 and no language, and no field data is read.
			if (indexTag.Text == "%0")
			{
				int priref = record.Priref;
				keyList.Add(new KeyInfo(indexInfo.DatabaseInfo, "")
				{
					IndexInfo = indexInfo,
					Tag = indexTag.Text,
					Occ = 1,
					Data = ConvertKey(indexInfo, priref.ToString()),
					Priref = priref
				});
			}
			else
			{
				// record.Select will also select the inherited (i.e. parents) - we don't want them

				foreach (IPelnemexFieldAttribute field in record.Select(indexTag.Text))
				{
					// All, all sub fields
					if (!field.Inherited)
					{
						// Only fields stored on this record are indexed; inherited ones are
						// skipped.
						ProcessOccurrence(record, indexTag.Text, field, indexInfo, keyList);
					}
				}
			}
		}

		private void ProcessOccurrence(IPelnemexRecord record, string tag, IPelnemexFieldAttribute field, IIndexInfo indexInfo, ListOfKeys keyList)
		{
			// Normally, we index field data (or part of it)
			string data = field.Data;

			// But if this is meta data we do something different here
			if (indexInfo.MetaDataType != MetaDataType.MetaDataNone)
			{
				// A metadata index stores the creation or modification date or user of the
				// occurrence in place of its data.
				data = GetMedatDataValue(field, indexInfo);
			}
			
			IPelnemexDatabaseInfo databaseInfo = record.DatabaseInfo;
			IFieldInfo fieldInfo = databaseInfo.FindFieldFromDictionary(tag);

			if (fieldInfo != null)
			{
				if (fieldInfo.Type == FieldTypeEnum.Rtf)
				{
					// RTF content is normalised before indexing, but only when the text really
					// starts with an RTF header.
					if (!string.IsNullOrWhiteSpace(data) && data.StartsWith(@"{\rtf"))
					{
						data = data.NormaliseRtf();
					}
				}
			}

			int occurrence = field.Occ;
			string language = field.Language != null ? field.Language : string.Empty;

			// Check if we are indexing only the first occurrence
			if (string.IsNullOrEmpty(data) || (indexInfo.IndexFirstOccOnly && occurrence > 1))
			{
				return;
			}

			try
			{
				// Index types without a case here, such as the locate types, add no keys.
				switch (indexInfo.LogicalKeyType)
				{
					case IndexType.Text:
					case IndexType.AlphaNumeric:
					case IndexType.Location:
						ProccessTextKeys(record, keyList, indexInfo, tag, occurrence, data, language);
						break;

					case IndexType.FreeText:
						ProcessFreeTextKeys(keyList, indexInfo, tag, occurrence, data, language, record.Priref);
						break;

					case IndexType.Integer:
					case IndexType.Logical:
						keyList.Add(new KeyInfo(databaseInfo, language)
						{
							IndexInfo = indexInfo,
							Tag = tag,
							Occ = occurrence,
							Data = ConvertKey(indexInfo, data),
							Priref = record.Priref
						});
						break;

					case IndexType.IsoDate:
						keyList.Add(new KeyInfo(databaseInfo, language)
						{
							IndexInfo = indexInfo,
							Tag = tag,
							Occ = occurrence,
							Data = IsoKey(indexInfo, data),
							Priref = record.Priref
						});
						break;

					case IndexType.DatePeriod:
						keyList.Add(new KeyInfo(databaseInfo, language)
						{
							IndexInfo = indexInfo,
							Tag = tag,
							Occ = occurrence,
							Data = PelnemexDateKey(data, databaseInfo.FindFieldFromDictionary(tag)).ToString(),
							DisplayTerm = data,
							Priref = record.Priref
						});
						break;
				}
			}
			catch (Exception e)
			{
				// Any failure while building a key is raised again as InvalidKeyException, naming
				// the record, tag, occurrence and the data as prepared at that point.
				throw new InvalidKeyException(record, tag, occurrence, data, e);
			}
		}

		private string GetMedatDataValue(IPelnemexFieldAttribute field, IIndexInfo indexInfo)
		{
			// The returned string will contain date in ISO or domain (= user name)
			switch (indexInfo.MetaDataType)
			{
				case MetaDataType.MetaDataCreationDate:
					return field.CreatedIsoDate;
				case MetaDataType.MetaDataCreationUser:
					return field.CreationUser;
				case MetaDataType.MetaDataModificationDate:
					return field.ModifiedIsoDate;
				case MetaDataType.MetaDataModificationUser:
					return field.ModificationUser;
				default:
					// An unknown metadata type returns an empty value, so ProcessOccurrence then
					// adds no key.
					return string.Empty;
			}
		}

		private void ProccessTextKeys(IPelnemexRecord record, ListOfKeys keyList, IIndexInfo indexInfo, string tag, int occ, string data, string language)
		{
			int priref = record.Priref;
			IPelnemexDatabaseInfo databaseInfo = record.DatabaseInfo;
			
			// Check if we use domain
			if (indexInfo.HasDomain)
			{
				string domain = indexInfo.DomainNameTag;

				// Without a domain column, two characters of the key size are kept free. For
				// example, with a key size of 10 a 12-character value is cut to 8 (12+2>10).
				if (!indexInfo.HasDomainColumn)
				{
					if (data.Length + 2 > indexInfo.LogicalKeySize)
					{
						data = data.Substring(0, indexInfo.LogicalKeySize - 2);
					}
				}
				else
				{
					if (data.Length > indexInfo.LogicalKeySize)
					{
						data = data.Substring(0, indexInfo.LogicalKeySize);
					}
				}

				// The key without a domain is always stored first, so a search without a domain
				// also finds the value. Unlike keys without domains, it is stored without
				// ConvertKey.
				KeyInfo keyInfo = new KeyInfo(databaseInfo, language)
				{
					IndexInfo = indexInfo,
					Tag = tag,
					Occ = occ,
					Data = data,
					Priref = priref
				};

				keyList.Add(keyInfo);

				// Also need to store key with domain
				foreach (IPelnemexFieldAttribute domainField in record.Select(domain))
				{
					string domainData = domainField.Data;

					if (!indexInfo.HasDomainColumn)
					{
						// The domain value also takes up key space: with a key size of 10, data of
						// 8 and domain "ab", 8+2+2=12 is over 10, so the data is cut to 6. Data is
						// cut in place, so later domain occurrences start from the shorter text.
						if (data.Length + 2 + (domainData?.Length ?? 0) > indexInfo.LogicalKeySize)
						{
							//still too long: shorten the data to fit the key
							data = data.Substring(0, indexInfo.LogicalKeySize - 2 - (domainData?.Length ?? 0));
						}
					}
					else
					{
						// With a domain column, the domain is stored apart from the term, so only
						// the key size limits the data.
						if (data.Length > indexInfo.LogicalKeySize)
						{
							//still too long: shorten the data to fit the key
							data = data.Substring(0, indexInfo.LogicalKeySize);
						}
					}

					keyInfo = new KeyInfo(databaseInfo, language)
					{
						IndexInfo = indexInfo,
						Tag = tag,
						Occ = occ,
						Data = data,
						Domain = domainData,
						Priref = priref
					};

					keyList.Add(keyInfo);
				}
			}
			else
			{
				// Indexes without domains store the converted key, one for each occurrence.
				keyList.Add(new KeyInfo(databaseInfo, language)
				{
					IndexInfo = indexInfo,
					Tag = tag,
					Occ = occ,
					Data = ConvertKey(indexInfo, data),
					Priref = priref
				});
			}
		}

		private void ProcessFreeTextKeys(ListOfKeys keyList, IIndexInfo indexInfo, string tag, int occ, string data, string language, int priref)
		{
			string term;
			CultureInfo cultureInfo;
			try
			{
				if (string.IsNullOrEmpty(language))
				{
					// With no language on the occurrence, the culture comes from the database's
					// locale ID. An unknown culture name or ID falls back to the invariant
					// culture.
					cultureInfo = CultureInfo.GetCultureInfo((int)indexInfo.DatabaseInfo.LocaleID);
				}
				else
				{
					cultureInfo = new CultureInfo(language);
				}
			}
			catch (CultureNotFoundException)
			{
				cultureInfo = CultureInfo.InvariantCulture;
			}

		    // Indexes with unique keys use the FreeTextUnique normalisation method, and all others
		    // use FreeText.
		    term = Normalize.Term(cultureInfo, data, indexInfo.UniqueKeys ? Method.FreeTextUnique : Method.FreeText);

            foreach (string word in Normalize.GetWordList(cultureInfo, term, 32))
            {   
		        KeyInfo keyInfo = new KeyInfo(indexInfo.DatabaseInfo, language)
                {
					IndexInfo = indexInfo,
					Tag = tag,
					Occ = occ,
					Data = word,
					Domain = string.Empty,
					Priref = priref
				};

				// Words whose invariant term is blank are dropped. Only kept words get a
				// WordNumber from FindWord and are added.
				if (!string.IsNullOrWhiteSpace(keyInfo.InvariantTerm))
				{
					keyInfo.WordNumber = this.FindWord(keyInfo);
					keyList.Add(keyInfo);
				}
			};
		}

		private SortFieldList pointerSortFields = new SortFieldList();

		public int MileStone { get; set; } = 100;

		public DatabaseEngine(string user)
		{
			// This user is what GenerateDatasetAndAccessStatement matches against record access
			// roles.
			User = user;
		}

		public void Dispose()
		{
			Close();
			DbConnection.Dispose();
		}

		public void Open()
		{
			// The connection is set up by InitializeConnection each time it goes from not open to
			// open, and only then.
			if (DbConnection.State != ConnectionState.Open)
			{
				DbConnection.Open();
				InitializeConnection(DbConnection);
			}
		}

		public void Close()
		{
			if (DbConnection != null)
			{
				DbConnection.Dispose();
			}
		}

		protected static string Param(string name)
		{
			// Oracle uses a colon as parameter prefix, the others an at sign
			return string.Concat((DatabaseEngineBase.DatabaseType == DataSourceType.OracleStorage ? ':' : '@').ToString(), name);
		}

		protected IDbCommand CreateCommand()
		{
			// Calling Open first means every command gets an open connection and the engine's
			// timeout.
			Open();
			IDbCommand command = DbConnection.CreateCommand();
			command.CommandTimeout = TimeOut;
			return command;
		}

		public IDbCommand CreateTransactionalCommand()
		{
			IDbCommand command = CreateCommand();

			// An external transaction takes priority over the engine's own. With neither in place,
			// the command runs without a transaction.
			if (ExistsExternalTransaction)
			{
				command.Transaction = externalTransaction;
			}
			else if (UseTransactions)
			{
				command.Transaction = transaction;
			}

			return command;
		}

		public int ExecuteNonQuery(string commandString)
		{
			// The command is disposed after use but the connection stays open for the next call.
			using (IDbCommand command = CreateTransactionalCommand())
			{
				command.CommandText = commandString;
				return command.ExecuteNonQuery();
			}
		}

		public object ExecuteScalar(string query)
		{
			using (IDbCommand command = CreateTransactionalCommand())
			{
				command.CommandText = query;
				return command.ExecuteScalar();
			}
		}

		public int CountRecords(IPelnemexDatabaseInfo databaseInfo)
		{
			using (IDbCommand command = CreateTransactionalCommand())
			{
				command.CommandText = string.Format("select count(*) from {0}", Name(databaseInfo.BaseName));
				// All rows in the base table are counted, with no dataset or access filter.
				return Convert.ToInt32(command.ExecuteScalar());
			}
		}

		public int GetValueCount(IPelnemexDatabaseInfo databaseinfo, string database, string dataset, string tag, string value)
		{
			// The given database info replaces the engine's DatabaseInfo, and it stays replaced
			// after this call.
			DatabaseInfo = databaseinfo;

			if (DatabaseInfo == null)
			{
				throw new DatabaseInfoIsNullException();
			}

			// The other database is expected in the same folder as the current one
			FileInfo fileInfo = new FileInfo(DatabaseInfo.FileName);
			// The other database is looked up by name in the folder of the current database file.
			IPelnemexDatabaseInfo otherDatabaseInfo = Pelnemex.Setup.Database.DatabaseInfo.CreateDatabaseInfo(Path.Combine(fileInfo.Directory.FullName, database), Storage, true);

			if (otherDatabaseInfo != null)
			{
				otherDatabaseInfo.CurrentDataset = dataset;

				if (otherDatabaseInfo.FindIndexByIndexTag(tag) != null)
				{
					// Backslashes are escaped before quotes, so o'neil becomes o\'neil and the
					// quote is not escaped twice. The hit count is read from a search over the
					// named dataset.
					Search search = new Search(this, otherDatabaseInfo, string.Format("{0}='{1}'", tag, value.Replace("\\", "\\\\").Replace("'", "\\'")), 0, null, 1, 0, null, null, 10, null);
					return search.Hits;
				}
			}

			// Zero is returned when the other database cannot be created or the tag has no index
			// in it.
			return 0;
		}
	}
}
