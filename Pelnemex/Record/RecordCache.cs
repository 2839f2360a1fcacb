using System.Collections.Generic;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  /// <summary>
  /// A cache of linked records, read raw (without resolving links or inheriting data) through the database engine.
  /// </summary>
  public static class RecordCache
  {
    /// <summary>
    /// Entries stay until UpdateRecord removes them.
    /// </summary>
    private static readonly Dictionary<string, PelnemexRecord> records = new Dictionary<string, PelnemexRecord>();

    private static readonly object sync = new object();

    /// <summary>
    /// Reads a record, from the cache when it was read before.
    /// </summary>
    /// <param name="engine">The database engine to read with.</param>
    /// <param name="databaseInfo">The database of the record.</param>
    /// <param name="linkRef">The record number.</param>
    /// <returns>The record, or null.</returns>
    public static PelnemexRecord ReadRecord(IDatabaseEngine engine, IPelnemexDatabaseInfo databaseInfo, int linkRef)
    {
      var key = Key(databaseInfo, linkRef);
      PelnemexRecord record;
      lock (sync)
      {
        if (records.TryGetValue(key, out record))
        {
          return record;
        }
      }

      // The engine is called outside the lock so a slow read does not block lookups for other
      // keys. Two callers missing the same key may both read it, and the last one stored wins.
      record = engine.ReadRecord(databaseInfo, linkRef, null, RecordProcessingOptions.ReadLinkedRecordRaw) as PelnemexRecord;
      // Null results are not cached, so a missing record is asked for again on every call.
      if (record != null)
      {
        lock (sync)
        {
          records[key] = record;
        }
      }

      return record;
    }

    /// <summary>
    /// Gets the first occurrence of a field of a linked record.
    /// </summary>
    /// <param name="engine">The database engine to read with.</param>
    /// <param name="linkedDatabaseInfo">The linked database.</param>
    /// <param name="linkRefValue">The number of the linked record.</param>
    /// <param name="tag">The tag of the field.</param>
    /// <returns>The field, or null.</returns>
    public static IPelnemexField GetPelnemexField(IDatabaseEngine engine, IPelnemexDatabaseInfo linkedDatabaseInfo, int linkRefValue, string tag)
    {
      var record = ReadRecord(engine, linkedDatabaseInfo, linkRefValue);
      // The record is read and cached even when the tag is blank. Occurrence 1 is the first.
      return record == null || string.IsNullOrWhiteSpace(tag) ? null : record.GetPelnemexFieldEx(tag, 1);
    }

    /// <summary>
    /// Drops the cached copy of a record that has been written, so that it is read again.
    /// </summary>
    /// <param name="databaseInfo">The database of the record.</param>
    /// <param name="record">The record written.</param>
    public static void UpdateRecord(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord record)
    {
      lock (sync)
      {
        records.Remove(Key(databaseInfo, record.Priref));
      }
    }

    private static string Key(IPelnemexDatabaseInfo databaseInfo, int priref)
    {
      // Example: FileName "books" and priref 12 give "books|12".
      return databaseInfo.FileName + "|" + priref;
    }
  }
}
