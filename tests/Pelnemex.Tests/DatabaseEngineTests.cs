/*
 * Integration tests that run DatabaseEngine against a SQL Server shared through the "SqlServer"
 * test collection. NewEngine writes a books definition with the server's connection details, reads
 * it back, and makes the engine and its tables. NewPeople and DateIndex build further definitions
 * that other tests use. Each engine gets its own catalog, so a test sees only the rows it writes.
 * The tests cover writing, reading, updating and deleting records, with their index keys checked
 * through Search hit counts. They also cover locks, counters, both record readers, field metadata
 * and how server errors surface.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Database.IO;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Xunit;

namespace Pelnemex.Tests
{
    /// <summary>
    /// Every test class in this collection receives the same SqlServerFixture instance through its
    /// constructor.
    /// </summary>
    [Collection("SqlServer")]
    public class DatabaseEngineTests
    {
        private readonly SqlServerFixture server;

        public DatabaseEngineTests(SqlServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The test database definition stored in a fresh catalog of the SQL Server stand-in, with its tables made;
        /// define adds to the definition before it is saved.
        /// </summary>
        internal static DatabaseEngine NewEngine(SqlServerFixture server, out DatabaseInfo databaseInfo, Action<DatabaseInfo> define = null)
        {
            // The definition gets a folder of its own, and its files are saved there.
            databaseInfo = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "books");
            databaseInfo.DataSourceType = DataSourceType.SqlServerStorage;
            databaseInfo.ServerName = server.ServerName;
            // The GUID in "N" format is 32 hex digits with no hyphens, so every engine gets an
            // empty catalog of its own.
            databaseInfo.DsnName = "catalog" + Guid.NewGuid().ToString("N");
            databaseInfo.UserId = "pelnemex";
            databaseInfo.Password = "secret";
            // define runs before Save, so the fields and indexes it adds are in the saved file and
            // get their own tables.
            define?.Invoke(databaseInfo);
            databaseInfo.Save();
            // Read back, as the product does: reading links each field to its indexes.
            databaseInfo = (DatabaseInfo)DatabaseInfo.CreateDatabaseInfoUncached(databaseInfo.PhysicalPath, new Storage());
            var engine = (DatabaseEngine)DatabaseEngine.CreateDatabaseEngine(databaseInfo, "tester");
            // The tables are made from the definition read back, so they include anything define
            // added.
            engine.CreateTables(databaseInfo, true);
            return engine;
        }

        /// <summary>
        /// People (name na, indexed; birth date bd) beside the given database, in its catalog, saved; its tables are not made.
        /// </summary>
        internal static DatabaseInfo NewPeople(DatabaseInfo beside)
        {
            // The people file sits in the same folder as the given definition and copies its
            // source type, server, catalog and credentials, so both live in one catalog.
            var people = new DatabaseInfo(new Storage()) { PhysicalPath = Path.Combine(Path.GetDirectoryName(beside.PhysicalPath), "people.inf"), BaseName = "people" };
            people.AddField(FieldTypeEnum.Text, "na", "name", 50);
            people.AddField(FieldTypeEnum.DateIso, "bd", "birth", 10);
            // The new index's first tag is set to na, which makes the name field the indexed one.
            people.NewIndex(people, IndexType.Text).IndexTags[0].Text = "na";
            people.DataSourceType = beside.DataSourceType;
            people.ServerName = beside.ServerName;
            people.DsnName = beside.DsnName;
            people.UserId = beside.UserId;
            people.Password = beside.Password;
            people.Save();
            return people;
        }

        /// <summary>
        /// A stored date field di (iso_date) with a date index, added to the definition.
        /// </summary>
        internal static void DateIndex(DatabaseInfo databaseInfo)
        {
            databaseInfo.AddField(FieldTypeEnum.DateIso, "di", "iso_date", 10);
            databaseInfo.NewIndex(databaseInfo, IndexType.IsoDate).IndexTags[0].Text = "di";
        }

        /// <summary>
        /// Builds a Search for the query and returns its hit count as an int.
        /// </summary>
        private static int Hits(DatabaseEngine engine, DatabaseInfo databaseInfo, string query)
        {
            return (int)new Search(engine, databaseInfo, query).Hits;
        }

        [Fact]
        public void RecordsAreWrittenReadUpdatedAndDeletedWithTheirKeys()
        {
            DatabaseInfo databaseInfo;
            var engine = NewEngine(server, out databaseInfo, DateIndex);
            // The data table, three index tables, and the word list, lock and numbering tables
            // must all exist after CreateTables.
            Assert.True(new[] { "books", "books_Index000", "books_Index001", "books_Index002", "wordlist", "recordlocks", "auto_numbering" }.All(engine.TableExists));

            var record = new PelnemexRecord(engine, databaseInfo);
            record["ti", 1] = "War";
            record["ti", 2] = "Peace";
            record["nu", 1] = "7";
            record["di", 1] = "1999-12-31";
            engine.WriteRecord(record, null);
            // The first record written into a fresh catalog gets priref 1.
            Assert.Equal(1, record.Priref);

            var read = engine.ReadRecord(databaseInfo, record.Priref);
            // Both occurrences of ti come back in the order they were set.
            Assert.Equal(new[] { "War", "Peace" }, read.Select("ti").Select(f => f.Data));
            Assert.Equal(1, Hits(engine, databaseInfo, "title = peace"));
            Assert.Equal(1, Hits(engine, databaseInfo, "number = 7"));
            Assert.Equal(1, Hits(engine, databaseInfo, "iso_date = '1999-12-31'"));

            var changed = engine.ReadRecord(databaseInfo, record.Priref);
            changed["ti", 2] = "Love";
            changed["di", 1] = "2010-10-10";
            // The record as first read is passed as the old version, so its keys are replaced.
            // After this, peace gives no hits, love gives one, and war, which is unchanged, still
            // gives one.
            engine.WriteRecord(changed, read);
            Assert.Equal("Love", engine.ReadRecord(databaseInfo, record.Priref)["ti", 2]);
            Assert.Equal(0, Hits(engine, databaseInfo, "title = peace"));
            Assert.Equal(1, Hits(engine, databaseInfo, "title = love"));
            Assert.Equal(1, Hits(engine, databaseInfo, "title = war"));
            // The old date 1999-12-31 now finds 0 records and the new date 2010-10-10 finds 1.
            Assert.Equal(new[] { 0, 1 }, new[] { "1999-12-31", "2010-10-10" }.Select(date => Hits(engine, databaseInfo, "iso_date = '" + date + "'")));

            engine.DeleteRecord(databaseInfo, record.Priref);
            // Once the record is deleted, reading its priref raises
            // DatabaseRecordNotFoundException, and its index keys are gone as well.
            Assert.Throws<DatabaseRecordNotFoundException>(() => engine.ReadRecord(databaseInfo, record.Priref));
            Assert.Equal(0, Hits(engine, databaseInfo, "title = love"));

            // ADAPL's valuecount: a value with a quote is counted too
            var quoted = new PelnemexRecord(engine, databaseInfo);
            quoted["ti", 1] = "Boys' Own";
            engine.WriteRecord(quoted, null);
            // The single quote in the value must reach the count query intact, so the one record
            // written is counted.
            Assert.Equal(1, engine.GetValueCount(databaseInfo, "books", "books", "ti", "Boys' Own"));
        }

        [Fact]
        public void LocksAndCountersAreKeptPerRecordAndTag()
        {
            DatabaseInfo databaseInfo;
            var engine = NewEngine(server, out databaseInfo);

            // Locks are kept by table name and record number. Record 12 was never written, so a
            // lock does not need a stored record.
            engine.LockRecord(databaseInfo, 12, "tester", true);
            Assert.True(engine.IsRecordLocked("books", 12));
            Assert.Equal("tester", engine.WhoLockedRecord("books", 12));
            Assert.Single(engine.ListRecordLocks(databaseInfo));
            engine.DeleteLock("books", 12);
            Assert.False(engine.IsRecordLocked("books", 12));

            // The starting value of the counter is not fixed, so only the step is checked.
            // IncreaseCounter returns the new value, and a later ReadCounter sees the same value.
            long first = engine.ReadCounter("books", "nu");
            Assert.Equal(first + 1, engine.IncreaseCounter("books", "nu"));
            Assert.Equal(first + 1, engine.ReadCounter("books", "nu"));
        }

        [Fact]
        public void ReadersStreamEveryRecord()
        {
            DatabaseInfo databaseInfo;
            var engine = NewEngine(server, out databaseInfo);
            foreach (var title in new[] { "War", "Peace" })
            {
                var record = new PelnemexRecord(engine, databaseInfo);
                record["ti", 1] = title;
                engine.WriteRecord(record, null);
            }

            // The XML reader is opened with the definition's connection details. After
            // SelectAllRecords it yields one document per record and then null once both are read.
            // EndRead comes before Close.
            var documents = PelnemexXDocumentReader.Create(databaseInfo);
            documents.Open(databaseInfo.ServerName, databaseInfo.DsnName, databaseInfo.UserId, databaseInfo.Password);
            documents.SelectAllRecords();
            Assert.NotNull(documents.GetRecord());
            Assert.NotNull(documents.GetRecord());
            Assert.Null(documents.GetRecord());
            documents.EndRead();
            documents.Close();

            var records = PelnemexRecordReader.Create(databaseInfo);
            // The record reader is given the engine before Open. It returns the records in the
            // order they were written: War, then Peace.
            records.DatabaseEngine = engine;
            records.Open(databaseInfo.ServerName, databaseInfo.DsnName, databaseInfo.UserId, databaseInfo.Password);
            records.SelectAllRecords();
            Assert.Equal("War", records.GetRecord()["ti", 1]);
            Assert.Equal("Peace", records.GetRecord()["ti", 1]);
            records.EndRead();
            records.Close();
        }

        [Fact]
        public void FieldMetaDataListsEachValueOfAnEnumeration()
        {
            DatabaseInfo databaseInfo;
            var engine = NewEngine(server, out databaseInfo);
            // The enumerated field is added only to the definition in memory, after the tables
            // were made. The metadata below is built from that definition.
            databaseInfo.AddField(FieldTypeEnum.Text, "st", "status", 10);
            var status = (FieldInfo)databaseInfo.FindFieldInfo("st");
            status.IsEnumeration = true;
            foreach (var value in new[] { "yes", "no" })
            {
                var enumerationValue = new EnumerationValueInfo { NeutralValue = value };
                enumerationValue.SetDescription(LanguageType.English, value.ToUpperInvariant());
                status.AddEnumerationValue(enumerationValue);
            }

            // The first entry of the result is a record whose Xml holds one field element per
            // metadata value, some of them with a lang attribute.
            var metaData = (PelnemexRecord)engine.GetMetaData(databaseInfo, 1, 0, new[] { "status" }, new RequestedFieldList(databaseInfo), new RequestedFieldList(databaseInfo))[0];

            // Only elements with no language or with English are kept, so the descriptions in
            // other languages drop out.
            var english = XDocument.Parse(metaData.Xml).Root.Elements("field").Where(f => (string)f.Attribute("lang") == null || (string)f.Attribute("lang") == "English");
            // Neutral values and their English descriptions are each numbered by occurrence, in
            // the order the values were added.
            Assert.Equal(new[] { "neutralValue 1 yes", "neutralValue 2 no", "enumerationValue 1 YES", "enumerationValue 2 NO" },
                english.Where(f => ((string)f.Attribute("tag")).Contains("Value")).Select(f => f.Attribute("tag").Value + " " + f.Attribute("occ").Value + " " + f.Value));
            // No display name was set, so its element is present but empty.
            Assert.Equal("", english.Single(f => (string)f.Attribute("tag") == "displayName").Value);
        }

        [Fact]
        public void StatementTheServerCannotRunRaisesSqlException()
        {
            DatabaseInfo databaseInfo;
            var engine = NewEngine(server, out databaseInfo);
            // The server's error reaches the caller as a SqlException, and its message names the
            // missing table.
            var exception = Assert.Throws<SqlException>(() => engine.ExecuteNonQuery("select * from nosuchtable"));
            Assert.Contains("no such table", exception.Message);
        }
    }
}
