/*
 * Reads and writes the stored records, their index keys and per-table counters through
 * parameterised commands from CreateTransactionalCommand. Unresolved link text in a record is
 * turned into references to records in a linked database, and each outcome is reported through
 * events. New records get a primary reference (priref) above the highest one in use and above the
 * last one handed out, then have their index keys rebuilt. Counters live in an auto_numbering
 * table keyed by database name and tag. Dataset-aware clearing limits deletes to the dataset's
 * priref range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup.Database;

namespace Pelnemex.Database
{
	public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine, IDisposable
	{
		/// <summary>
		/// Raised by ResolveLink when looking up a link value finds more than one candidate record.
		/// The first candidate is still used.
		/// </summary>
		public event EventHandler<MultiplePreferredTermsEventArgs> MultiplePreferredTerms;
		/// <summary>
		/// Resolves every non-empty occurrence of the field's tag and returns how many were
		/// handled. Whitespace-only values are counted too. Afterwards it deletes all occurrences
		/// of the tag. For example, if occurrences 2 and 3 hold text and 1 is empty, the result is
		/// 2.
		/// </summary>
		public int ResolveUnresolvedData(
			IPelnemexRecord record,
			IFieldInfo fieldInfo,
			bool fix)
		{
			// Only the concrete PelnemexRecord carries processing options, so other
			// implementations of the interface are resolved without this flag.
			if (record as PelnemexRecord != null)
			{
				(record as PelnemexRecord).ProcessingOptions |= RecordProcessingOptions.DisableModificationAndCreationDate;
			}
			int count = 0;
			int repCount = record.RepCount(fieldInfo.Tag);
			if (repCount > 0)
			{
				// Walks from the last occurrence down to the first. When ResolveLink deletes
				// occurrence occ, only higher numbers shift, and those have already been visited.
				while (repCount > 0)
				{
					var value = record[fieldInfo.Tag, repCount];
					if (!String.IsNullOrEmpty(value))
					{
						ResolveLink(
							record,
							fieldInfo,
							repCount,
							value,
							fix);
						count++;
					}
					repCount--;
				}
				record.Delete(fieldInfo.Tag);
			}
			return count;
		}
		
		/// <summary>
		/// Resolves one occurrence of a link field. It either removes the text, keeps an existing
		/// reference, or stores the reference it found and blanks the text. Each path reports what
		/// it did through the DeletedMergeData, Mismatch, MultiplePreferredTerms or ResolvedLink
		/// events.
		/// </summary>
		private void ResolveLink(
			IPelnemexRecord record, 
			IFieldInfo fieldInfo, 
			int occ,
			string value,
			bool fix)
		{
			// A whitespace-only value is removed only when it is the last occurrence of the tag
			// (RepCount <= occ). Otherwise it is left untouched and no event is raised.
			if (value.Trim().Length == 0)
			{
				if (record.RepCount(fieldInfo.Tag) <= occ)
				{
					record.Delete(fieldInfo.Tag, occ);
					if(DeletedMergeData != null)
					{
					  DeletedMergeData( this, new DeletedMergeDataEventArgs(record.Priref,
						  fieldInfo.Tag, occ, fieldInfo.LinkRefTag, fieldInfo.LinkedDatabaseInfo.BaseName));
					}
					return;
				}
			}
			else
			{
				var linkRefFieldInfo = record.DatabaseInfo.FindFieldInfo(fieldInfo.LinkRefTag);
				// When the reference field is itself a merged field, the text occurrence is
				// dropped without any lookup.
				if (linkRefFieldInfo != null && linkRefFieldInfo.IsMergedField)
				{
					record.Delete(fieldInfo.Tag, occ);
					if (DeletedMergeData != null)
					{
					  DeletedMergeData( this, new DeletedMergeDataEventArgs(record.Priref,
						  fieldInfo.Tag, occ, fieldInfo.LinkRefTag,
						  fieldInfo.LinkedDatabaseInfo.BaseName, value));
					}
					return;
				}

				// The domain narrows the lookup in the linked index. It comes either from the same
				// occurrence of a domain field or from a fixed name.
				string domain = GetDomain(record, fieldInfo, occ);
				var linkedDatabaseInfo = record.DatabaseInfo.LinkedDatabaseInfo(fieldInfo);
				var list = FindLinkRef(linkedDatabaseInfo, fieldInfo, domain, value, fix).ToList();
				string linkref = record[fieldInfo.LinkRefTag, occ];
				// The occurrence already has a reference. Mismatch is raised only if that
				// reference is not among the records matching the text, and DeletedMergeData is
				// raised otherwise. In both cases the text is cleared and the existing reference
				// is kept.
				if (!String.IsNullOrEmpty(linkref))
				{
					if (!list.Contains(Convert.ToInt32(linkref)))
					{
						if(Mismatch != null)
						{
							Mismatch( this, new MismatchEventArgs(record.Priref, fieldInfo, 
						occ, linkref, record[fieldInfo.Tag, occ]));
						}
					}
					else
					{
						if(DeletedMergeData != null)
						{
							DeletedMergeData( this, new DeletedMergeDataEventArgs(record.Priref,
						  fieldInfo.Tag, occ, fieldInfo.LinkRefTag,
						  fieldInfo.LinkedDatabaseInfo.BaseName, value));
						}
					}
					record.SetField(fieldInfo.Tag, occ, null);
					return;
				}
				var linkRef = 0;

				// If no record matches, ForceLinkedRecord is asked for a reference. A null result
				// leaves the list empty, so linkRef stays 0.
				if (list.Count == 0)
				{
					var indexTag = fieldInfo.LinkIndexTag;
					var indexInfo = linkedDatabaseInfo.FindIndexByIndexTag(indexTag);
					int? newLinkRef = ForceLinkedRecord(
						record.DatabaseInfo, linkedDatabaseInfo, indexInfo, 
						value, domain, fix);
					if (newLinkRef.HasValue)
					{
						list.Add((int) newLinkRef);
					}
				}
				if (list.Count > 1)
				{
					if(MultiplePreferredTerms != null)
					{
						MultiplePreferredTerms( this, new MultiplePreferredTermsEventArgs(
							record.Priref, fieldInfo.Tag, occ, value));
					}
				}
				// The reference is written first and the text is then blanked, so the occurrence
				// ends up holding only the reference.
				if (list.Count >= 1)
				{
					linkRef = list[0];       
					record[fieldInfo.LinkRefTag, occ] = linkRef.ToString();
					record[fieldInfo.Tag, occ] = string.Empty;
				}
				// Raised on every path that reaches this point, including when nothing was found.
				// In that case the reported reference is 0 and the record is left unchanged.
				if(ResolvedLink != null)
				{
					ResolvedLink( this, new ResolvedLinkEventArgs(record.Priref, fieldInfo.Tag, occ, value,
					fieldInfo.LinkRefTag, linkRef, linkedDatabaseInfo.BaseName));
				}
			}
		}

		/// <summary>
		/// Takes the domain from the record when the field names a per-occurrence domain tag.
		/// Otherwise it uses the field's fixed domain name, which may be null or empty.
		/// </summary>
		private string GetDomain(IPelnemexRecord record, IFieldInfo fieldInfo, int occ)
		{
			if (!String.IsNullOrEmpty(fieldInfo.LinkDomainTag))
			{
				return record[fieldInfo.LinkDomainTag, occ];
			}
			return fieldInfo.LinkDomainName;
		}

		/// <summary>
		/// Checks the reference against the field's own linked database by passing it to CheckLref.
		/// </summary>
		private bool CheckLinkRef(int linkref, IFieldInfo fieldInfo)
		{
			return CheckLref(linkref, fieldInfo.LinkedDatabaseInfo);
		}

		/// <summary>
		/// Finds the linked database's index for the field's link index tag and searches it for the
		/// value within the domain. It throws if the linked database has no such index.
		/// </summary>
		private IEnumerable<int> FindLinkRef(
			IPelnemexDatabaseInfo linkedDatabaseInfo,
			IFieldInfo fieldInfo,
			string domain,
			string value, 
			bool fix)
		{
			var indexTag = fieldInfo.LinkIndexTag;
			var indexInfo = linkedDatabaseInfo.FindIndexByIndexTag(indexTag);
			if (indexInfo == null)
			{
				throw new Exception(String.Format(
					"Index for tag '{0}' not found for database '{1}'",
					indexTag, linkedDatabaseInfo.BaseName));
			}
			var databaseInfo = fieldInfo.DatabaseInfo;

			return SearchLinkRef(databaseInfo, linkedDatabaseInfo, indexInfo, domain, value, fix);
		}

		/// <summary>
		/// Suggests words from the wordlist table that start with searchValue, ordered by display
		/// term. A null field and an empty language mean no enumeration translation and no language
		/// parameter.
		/// </summary>
		protected List<AutoCompleteObject> AutoCompleteWordList(string searchValue, int limit)
		{
			var query =
				"select " + TopString(limit) + Name(DisplayTermParameter) + " from " + Name("wordlist") +
					" where " + Name(TermParameter) + " like " + Param(TermParameter) +
						" order " +
							" by " + Name(DisplayTermParameter);
			return AutoCompleteSql(null, query, searchValue, limit, String.Empty);
		}

		/// <summary>
		/// Runs an autocomplete query whose first column is the term. The query must use the term
		/// parameter and, when a language is given, the language parameter.
		/// </summary>
		protected List<AutoCompleteObject> AutoCompleteSql(
			IFieldInfo fieldInfo,
			string sqlCommand,
			string searchValue,
			int limit,
			string language)
		{
			using (var command = CreateTransactionalCommand())
			{
				// Pre-sizes the list to the limit. A limit of zero or below gives capacity 0, and
				// the list can still grow.
				var list = new List<AutoCompleteObject>(limit > 0 ? limit : 0);

				command.CommandText = sqlCommand;
				// The trailing % turns LIKE into a prefix match. For example, "amst" becomes
				// "amst%" and matches "amsterdam".
				command.Parameters.Add(Parameter(TermParameter, searchValue + "%"));
				if (!String.IsNullOrEmpty(language))
				{
					command.Parameters.Add(Parameter(LanguageParameter, language));
				}
				using (var reader = command.ExecuteReader())
				{
					string term;
					int languageNumber = Pelnemex.Setup.PelnemexObject.LanguageNo(language);
					while (reader.Read())
					{
						term = reader.GetString(0);
						// For enumeration fields the stored term is looked up among the
						// enumeration values and replaced by its text in the requested language.
						// Terms with no matching value are returned as stored.
						if (fieldInfo != null && fieldInfo.IsEnumeration)
						{
							var enumerationValueinfo = fieldInfo.FindEnumerationValue(term);
							if (enumerationValueinfo != null)
							{
								term = enumerationValueinfo.GetLanguageValue(languageNumber);
							}
						}
						list.Add(new AutoCompleteObject
						{
							Term = term
						});
					}
					reader.Close();
				}
				return list;
			}
		}

		/// <summary>
		/// Returns the stored counter, or 0 when no row exists. When an identifier is given, it is
		/// used as the database name and the tag becomes an empty string, so ReadCounter("db",
		/// "IN", "x") reads the row ("x", "").
		/// </summary>
		public long ReadCounter(string databaseName, string tag, string identifier = null)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText = SelectCounter();
				command.Parameters.Add(
					Parameter("0", string.IsNullOrWhiteSpace(identifier)
					               	? databaseName
					               	: identifier));
				command.Parameters.Add(
					Parameter("1", string.IsNullOrWhiteSpace(identifier)
					               	? tag
					               	: string.Empty));
				object result = command.ExecuteScalar();
				return result != null ? Convert.ToInt64(result) : 0;
			}
		}

		/// <summary>
		/// Adds one to the counter and returns the new value. A missing row is inserted with 1, and
		/// a stored 7 becomes 8. The select and the write share one command, so the parameters "0"
		/// and "1" added here also bind the insert or update.
		/// </summary>
		public long IncreaseCounter(string databaseName, string tag, string identifier = "")
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText = SelectCounter();
				command.Parameters.Add(
					Parameter("0", string.IsNullOrWhiteSpace(identifier)
					               	? databaseName
					               	: identifier));
				command.Parameters.Add(
					Parameter("1", string.IsNullOrWhiteSpace(identifier)
					               	? tag
					               	: string.Empty));
				long count;
				object result = command.ExecuteScalar();
				if (result == null)
				{
					count = 1;
					command.CommandText = CreateCounter(count);
				}
				else
				{
					count = Convert.ToInt64(result) + 1;
					command.CommandText = UpdateCounter(count);
				}
				command.ExecuteNonQuery();
				return count;
			}
		}

		/// <summary>
		/// Sets the counter to count, inserting the row if none exists. The same identifier
		/// substitution as in ReadCounter applies.
		/// </summary>
		public void WriteCounter(string databaseName, string tag, long count, string identifier = null)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText = SelectCounter();
				command.Parameters.Add(
					Parameter("0", string.IsNullOrWhiteSpace(identifier)
					               	? databaseName
					               	: identifier));
				command.Parameters.Add(
					Parameter("1", string.IsNullOrWhiteSpace(identifier)
					               	? tag
					               	: string.Empty));
				object result = command.ExecuteScalar();
				command.CommandText = result == null ? CreateCounter(count) : UpdateCounter(count);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes the counter row for the exact database name and tag. The identifier substitution
		/// used by the other counter methods does not apply here.
		/// </summary>
		public void DeleteCounter(string databaseName, string tag)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText = SelectCounter();
				command.Parameters.Add(Parameter("0", databaseName));
				command.Parameters.Add(Parameter("1", tag));
				// The parameters "0" and "1" added above bind to the placeholders in this delete
				// statement.
				command.CommandText =
					String.Format(
						"delete from auto_numbering where database_name = {0} and " +
						"tag = {1}",
						Param("0"), Param("1"));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Used by every counter method. The statement expects the parameters "0" (database name)
		/// and "1" (tag).
		/// </summary>
		private static string SelectCounter()
		{
			return String.Format(
				"select counter from auto_numbering where database_name = {0} and " +
			"tag = {1}",
				Param("0"),
				Param("1"));
		}

		/// <summary>
		/// The count is formatted straight into the SQL text. The name and tag still come from
		/// parameters "0" and "1", which the caller must already have added to the command.
		/// </summary>
		private static string CreateCounter(long count)
		{
			return String.Format(
				"insert into auto_numbering (database_name, tag, counter) values " +
				" ({0}, {1}, {2})",
				Param("0"),
				Param("1"),
				count);
		}

		/// <summary>
		/// Like CreateCounter, this embeds count as a literal and relies on parameters "0" and "1"
		/// already being on the command.
		/// </summary>
		private static string UpdateCounter(long count)
		{
			return String.Format(
				"update auto_numbering set counter = {0} " +
				"where database_name = {1} and tag = {2}",
				count,
				Param("0"),
				Param("1"));
		}

		/// <summary>
		/// Stores a new record row. A priref of 0 means "assign one", and the assigned value is
		/// written back onto the record before the insert. Index keys are built afterwards from all
		/// of the record's tags.
		/// </summary>
		public void WriteNewRecord(IPelnemexRecord record, IDatasetInfo datasetInfo = null)
		{
			using (var command = CreateTransactionalCommand())
			{
				if (record.Priref == 0)
				{
					record.Priref = GetNewPriref(record.DatabaseInfo, datasetInfo);
				}
				command.CommandText =
					String.Format(
						"insert into {0} (priref, creation, modification, data) values " +
						" ({1}, {2}, {3}, {4})",
						Name(record.DatabaseInfo.BaseName),
						Param("1"), Param("2"), Param("3"), Param("4"));
				command.Parameters.Add(Parameter("1", record.Priref));
				command.Parameters.Add(Parameter("2", record.Creation));
				command.Parameters.Add(Parameter("3", record.Modification));
				command.Parameters.Add(Parameter("4", record.Xml));
				command.ExecuteNonQuery();
			}
			// With no old record, every tag counts as changed, so every index key of the new
			// record is created.
			UpdateIndexes(null, record, true);
		}
		/// <summary>
		/// Limits index maintenance to the tags that differ from the old record. When there is no
		/// old record, all tags present are used.
		/// </summary>
		private void UpdateIndexes(IPelnemexRecord oldRecord, IPelnemexRecord record, bool fix)
		{
			var changedTags = oldRecord != null ?
				PelnemexRecord.GetChangedTags(record, oldRecord) :
				record.Tags.Keys.ToList();
			CheckIndexes(record, oldRecord, changedTags, fix);
		}

		/// <summary>
		/// Lazily yields the first index tag of each index whose keys differ between the old and
		/// new record. Keys only in the new record count as inserted, and keys only in the old
		/// record count as deleted.
		/// </summary>
		private IEnumerable<string> GetMatchingIndexesTagList(
			IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord oldRecord, IPelnemexRecord record)
		{
			foreach (var indexInfo in databaseInfo.IndexList)
			{
				var oldKeys = GetRecordKeys(oldRecord, indexInfo);
				var newKeys = GetRecordKeys(record, indexInfo);
				var insertedKeys = newKeys - oldKeys;
				var deletedKeys = oldKeys - newKeys;
				if (insertedKeys.Count > 0 || deletedKeys.Count > 0)
				{
					yield return indexInfo.IndexTags.First().Text;
				}
			}
		}

		/// <summary>
		/// Writes the record's XML and a fresh modification time. The time is set on the record
		/// object first, so the object and the row carry the same value.
		/// </summary>
		private void UpdateDataColumn(IPelnemexRecord record)
		{
			using (var command = CreateTransactionalCommand())
			{
				record.Modification = DateTime.Now;
				command.CommandText =
					String.Format(
						"update {0} set data = {1}, modification = {2} where priref = {3}",
						Name(record.DatabaseInfo.BaseName), Param("1"), Param("2"),
						record.Priref);
				command.Parameters.Add(Parameter("1", record.Xml));
				command.Parameters.Add(Parameter("2", record.Modification));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Variant for raw XML with no record object. The modification time written is the current
		/// time and is not returned to the caller.
		/// </summary>
		public void UpdateDataColumn(IPelnemexDatabaseInfo databaseInfo, string recordXml, int priref)
		{
			using (var command = CreateTransactionalCommand())
			{
				DateTime modification = DateTime.Now;
				command.CommandText =
					String.Format(
						"update {0} set data = {1}, modification = {2} where priref = {3}",
						Name(databaseInfo.BaseName), Param("1"), Param("2"),
						priref);
				command.Parameters.Add(Parameter("1", recordXml));
				command.Parameters.Add(Parameter("2", modification));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Unlike UpdateDataColumn, this writes the record's own creation and modification values
		/// unchanged, together with its data.
		/// </summary>
		public void UpdateMetaData(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord record)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText =
					"update " + Name(databaseInfo.BaseName) + " set data = " + Param(DataParameter) +
					", creation = " + Param(CreationParameter) + ", modification = " + Param(ModificationParameter) +
					" where priref = " + Param(PrirefParameter);
				command.Parameters.Add(Parameter(DataParameter, record.Xml));
				command.Parameters.Add(Parameter(PrirefParameter, record.Priref));
				command.Parameters.Add(Parameter(ModificationParameter, record.Modification));
				command.Parameters.Add(Parameter(CreationParameter, record.Creation));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes only the main table row and returns the number of rows removed, which is 0 when
		/// the priref does not exist.
		/// </summary>
		private int DeleteRecordData(IPelnemexDatabaseInfo databaseInfo, int priref)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText =
					"delete  from " + Name(databaseInfo.BaseName) +
						" where priref = " + Param(PrirefParameter);
				command.Parameters.Add(Parameter(PrirefParameter, priref));
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads the raw data column for the priref and builds a PelnemexRecord from that XML.
		/// Nothing is written back.
		/// </summary>
		public PelnemexRecord RepairRecord(IPelnemexDatabaseInfo databaseInfo, int priref)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText =
					"select data from " + Name(databaseInfo.BaseName) +
						" where priref = " + Param(PrirefParameter);
				command.Parameters.Add(Parameter(PrirefParameter, priref));
				string xml = command.ExecuteScalar().ToString();
				return new PelnemexRecord(xml);
			}
		}
		/// <summary>
		/// Picks the next priref. It starts from the current maximum plus one, or from 1, or from
		/// the dataset's lower limit when the table or range is empty. It then moves past
		/// LastAssignedPriref. For example, with a maximum of 41 and a last assigned value of 45,
		/// the result is 46.
		/// </summary>
		private int GetNewPriref(IPelnemexDatabaseInfo databaseInfo, IDatasetInfo datasetInfo = null)
		{
			// With no explicit dataset, the database's current dataset, if any, sets the range
			// that max(priref) is taken over.
			if (datasetInfo == null && !String.IsNullOrEmpty(databaseInfo.CurrentDataset))
			{
				datasetInfo = databaseInfo.FindDataset(databaseInfo.CurrentDataset);
			}
			var datasetFilter = datasetInfo != null ? DatasetLimitFilter(datasetInfo,"where") : string.Empty;

			using (var command = CreateTransactionalCommand())
			{
				command.CommandText =
					String.Format(
						"select max(priref) from {0}{1}", Name(databaseInfo.BaseName), datasetFilter);
				// max over no rows yields a SQL NULL, which arrives as DBNull.Value rather than
				// null.
				var maxPriref = command.ExecuteScalar();
				int newPriref = maxPriref == DBNull.Value
				                	? datasetInfo == null ? 1 : datasetInfo.LowerLimit
				                	: Convert.ToInt32(maxPriref) + 1;
				while (newPriref <= databaseInfo.LastAssignedPriref)
				{
					newPriref++;
				}
				// Remembers the value on the database info so the next call, even before this row
				// is written, gets a higher number.
				databaseInfo.LastAssignedPriref = newPriref;
				return newPriref;
			}
		}

		/// <summary>
		/// Locks are cleared only when the main table exists. Without a current dataset the work is
		/// handed to CreateTables. With one, only rows in the dataset's priref range are removed
		/// from the main table, the record access table and the indexes.
		/// </summary>
		public void ClearDatabase(IPelnemexDatabaseInfo databaseInfo, bool createCommonTables = false)
		{
			if (TableExists(databaseInfo.BaseName))
			{
				DeleteLocks(databaseInfo, null);
			}
			if (databaseInfo.CurrentDatasetInfo == null)
			{
				CreateTables(databaseInfo, createCommonTables);
				return;
			}
			DeleteRowsForDataset(databaseInfo.BaseName, databaseInfo.CurrentDatasetInfo);
			ClearRecordAccess(databaseInfo);
			ClearIndexes(databaseInfo);
		}

		private void ClearRecordAccess(IPelnemexDatabaseInfo databaseInfo)
		{
			var tableName = databaseInfo.BaseName + "_record_access";
			if (TableExists(tableName))
			{
				DeleteRowsForDataset(tableName, databaseInfo.CurrentDatasetInfo);
				return;
			}
			// The record_access table has not yet been created.
			// In this case it is created.
			CreateRecordAccessTable(databaseInfo);
		}

		/// <summary>
		/// Without a dataset the filter is empty and every row of the table is deleted.
		/// </summary>
		private void DeleteRowsForDataset(string tableName, IDatasetInfo datasetInfo)
		{
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText =
					String.Format(
						"delete from {0}{1}", Name(tableName),
						DatasetLimitFilter(datasetInfo, "where"));
				command.ExecuteNonQuery();
			}
		}

		// Returns a clause filter for a specified dataset. If there is no dataset, an empty string is returned.
		private static string DatasetLimitFilter(IDatasetInfo datasetInfo, string clause = "where")
		{
			// The leading space lets the result be appended directly after a table name. For
			// limits 1000 and 1999 it yields " where priref between 1000 and 1999", and both ends
			// are inclusive.
			if (datasetInfo == null)
			{
				return string.Empty;
			}
			return string.Format(" {0} priref between {1} and {2}",
				clause, datasetInfo.LowerLimit, datasetInfo.UpperLimit);
		}

		/// <summary>
		/// Removes index keys whose priref no longer has a row in the database's main table and
		/// returns how many were removed. A missing index table returns 0.
		/// </summary>
		private int RemoveOrphanKeysForIndex(IIndexInfo indexInfo)
		{
			if (!TableExists(indexInfo.TableName))
			{
				return 0;
			}
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText =
					String.Format(
						"delete from {0} where priref not in (select priref from {1})",
						Name(indexInfo.TableName),
						Name(indexInfo.DatabaseInfo.BaseName));
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Builds the insert statement for one key and runs it. Domain indexes take the domain
		/// layout whatever their key type. Otherwise, integer, ISO date, and text or liaison keys
		/// each get their own column set, and any other type gets the full layout without a domain.
		/// </summary>
		private void AddTextKey(KeyInfo keyInfo)
		{
			var indexInfo = keyInfo.IndexInfo;
			if (indexInfo == null)
			{
				throw new DatabaseEngineNullException();
			}
			using (var command = CreateTransactionalCommand())
			{
				if (indexInfo.HasDomain)
				{
					InsertTextKeyWithDomainPost63(
						indexInfo, keyInfo, command);
				}
				else
				{
					switch (indexInfo.LogicalKeyType)
					{
						case IndexType.Integer:
							InsertIntegerKeyPost63(
								indexInfo, keyInfo, command);
							break;
						case IndexType.IsoDate:
							InsertIsoDateKeyPost63(
								indexInfo, keyInfo, command);
							break;
						case IndexType.Text:
						case IndexType.liaison:
							InsertTermKey(indexInfo, keyInfo, command);
							break;
						default:
							InsertTextKeyWithoutDomainPost63(indexInfo, keyInfo, command);
							break;
					}
				}
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Layout with stripped term, both dmp values and language. The three term columns pass
		/// through TruncateKey, and the dmp values are stored as given.
		/// </summary>
		private void InsertTextKeyWithoutDomainPost63(IIndexInfo indexInfo, KeyInfo keyInfo, IDbCommand command)
		{
			command.CommandText =
				String.Format(
					"insert into {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) values " +
						"({8}, {9}, {10}, {11}, {12}, {13}, {14})",
					Name(indexInfo.TableName),
					Name(TermParameter),
					Name(DisplayTermParameter),
					Name(StrippedTermParameter),
					Name("dmp_primary"),
					Name("dmp_secondary"),
					Name(LanguageParameter),
					Name("priref"),
					Param(TermParameter),
					Param(DisplayTermParameter),
					Param(StrippedTermParameter),
					Param(DmpPrimaryParameter),
					Param(DmpSecondaryParameter),
					Param(LanguageParameter),
					Param(PrirefParameter));
			command.Parameters.Add(Parameter(
				TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
			command.Parameters.Add(Parameter(
				DisplayTermParameter, indexInfo.TruncateKey(keyInfo.DisplayTerm)));
			command.Parameters.Add(Parameter(
				StrippedTermParameter, indexInfo.TruncateKey(keyInfo.StrippedTerm)));
			command.Parameters.Add(Parameter(DmpPrimaryParameter, keyInfo.DmpPrimary));
			command.Parameters.Add(Parameter(DmpSecondaryParameter, keyInfo.DmpSecondary));
			// A null language is stored as an empty string.
			command.Parameters.Add(Parameter(
				LanguageParameter, string.IsNullOrEmpty(keyInfo.Language)
				                   	? string.Empty
				                   	: keyInfo.Language));
			command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
		}

		/// <summary>
		/// The term is stored as a number. It is parsed with the US culture, so a "." decimal
		/// separator is read the same way whatever the current culture is.
		/// </summary>
		private void InsertIsoDateKeyPost63(IIndexInfo indexInfo, KeyInfo keyInfo, IDbCommand command)
		{
			command.CommandText =
				"insert into " + Name(indexInfo.TableName) +
					" (" + Name(TermParameter) +
					", " + Name(DisplayTermParameter) +
					", " + Name("priref") + ") values  (" + Param(TermParameter) +
					", " + Param(DisplayTermParameter) +
					", " + Param(PrirefParameter) + ")";
			var term = Convert.ToDouble(keyInfo.Term, UsCultureInfo);
			command.Parameters.Add(Parameter(TermParameter, term));
			command.Parameters.Add(Parameter(DisplayTermParameter, keyInfo.DisplayTerm));
			command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
		}

		/// <summary>
		/// The term is passed as its original value, without truncation or conversion.
		/// </summary>
		private void InsertIntegerKeyPost63(IIndexInfo indexInfo, KeyInfo keyInfo, IDbCommand command)
		{
			command.CommandText =
				"insert into " + Name(indexInfo.TableName) +
					" (" + Name(TermParameter) + ", " + Name("priref") + ") values  (" +
						Param(TermParameter) + ", " + Param(PrirefParameter) + ")";
			command.Parameters.Add(Parameter(TermParameter, keyInfo.Term));
			command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
		}

		/// <summary>
		/// Used for Text and liaison keys. Only the truncated term, the truncated display term and
		/// the priref are stored.
		/// </summary>
		private void InsertTermKey(
			IIndexInfo indexInfo,
			KeyInfo keyInfo,
			IDbCommand command)
		{
			command.CommandText =
				  "insert into " + Name(indexInfo.TableName) +
					 " (" + Name(TermParameter) +
					   ", " + Name(DisplayTermParameter) +
						", " + Name("priref") + ") values  " +
						 "(" + Param(TermParameter) +
						  ", " + Param(DisplayTermParameter) +
						   ", " + Param(PrirefParameter) + ")";
			command.Parameters.Add(Parameter(TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
			command.Parameters.Add(Parameter(DisplayTermParameter, indexInfo.TruncateKey(keyInfo.DisplayTerm)));
			command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
		}

		/// <summary>
		/// Domain layout with only term, display term, domain and priref: no stripped term, dmp
		/// values or language.
		/// </summary>
		private void InsertTextKeyWithDomainPre63(
			IIndexInfo indexInfo,
			KeyInfo keyInfo,
			IDbCommand command)
		{
			command.CommandText =
				"insert into " + Name(indexInfo.TableName) +
					" (" + Name(TermParameter) +
					", " + Name(DisplayTermParameter) +
					", " + Name(DomainParameter) +
					", " + Name("priref") + ") values  (" + Param(TermParameter) +
					", " + Param(DisplayTermParameter) +
					", " + Param(DomainParameter) +
					", " + Param(PrirefParameter) + ")";
			command.Parameters.Add(Parameter(TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
			command.Parameters.Add(Parameter(DisplayTermParameter, indexInfo.TruncateKey(keyInfo.DisplayTerm)));
			command.Parameters.Add(Parameter(DomainParameter, keyInfo.Domain));
			command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
		}

		/// <summary>
		/// Full domain layout. Unlike the layout without a domain, the language is passed as is,
		/// even when null.
		/// </summary>
		private void InsertTextKeyWithDomainPost63(IIndexInfo indexInfo, KeyInfo keyInfo, IDbCommand command)
		{
			command.CommandText =
				"insert into " + Name(indexInfo.TableName) +
					" (" + Name(TermParameter) +
					", " + Name(DisplayTermParameter) +
					", " + Name(StrippedTermParameter) +
					", " + Name(DomainParameter) +
					", " + Name("dmp_primary") +
					", " + Name("dmp_secondary") +
					", " + Name(LanguageParameter) +
					", " + Name("priref") + ") values  (" + Param(TermParameter) +
					", " + Param(DisplayTermParameter) +
					", " + Param(StrippedTermParameter) +
					", " + Param(DomainParameter) +
					", " + Param(DmpPrimaryParameter) +
					", " + Param(DmpSecondaryParameter) +
					", " + Param(LanguageParameter) +
					", " + Param(PrirefParameter) + ")";
			command.Parameters.Add(Parameter(TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
			command.Parameters.Add(Parameter(DisplayTermParameter, indexInfo.TruncateKey(keyInfo.DisplayTerm)));
			command.Parameters.Add(Parameter(StrippedTermParameter, indexInfo.TruncateKey(keyInfo.StrippedTerm)));
			command.Parameters.Add(Parameter(DomainParameter, keyInfo.Domain));
			command.Parameters.Add(Parameter(DmpPrimaryParameter, keyInfo.DmpPrimary));
			command.Parameters.Add(Parameter(DmpSecondaryParameter, keyInfo.DmpSecondary));
			command.Parameters.Add(Parameter(LanguageParameter, keyInfo.Language));
			command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
		}

		/// <summary>
		/// Converts a value to a day number counted from startDate, where startDate itself gives 1
		/// and the next day gives 2. On a parse failure it returns false and leaves the day number
		/// at -1.
		/// </summary>
		public static bool TryParsePelnemexDateKey(object data, IFieldInfo fieldInfo, out int pelnemexDate)
		{
			var dateFormat = GetDatePattern(fieldInfo);
			pelnemexDate = -1;
			DateTime date;
			if (!string.IsNullOrEmpty(dateFormat))
			{
				// The field's date pattern is assigned to the shared culture object before parsing
				// and stays set on it after the call returns.
				pelnemexCultureInfo.DateTimeFormat.ShortDatePattern = dateFormat;
				if (!DateTime.TryParse(data.ToString(), pelnemexCultureInfo, System.Globalization.DateTimeStyles.None, out date))
				{
					return false;
				}
			}
			else if (!DateTime.TryParse(data.ToString(), out date))
			{
				return false;
			}
			// Days counts whole days, so a time of day later than startDate's does not move the
			// result to the next number.
			pelnemexDate = (date - startDate).Days + 1;
			return true;
		}
	}
}
