/*
 * Exercises maintenance operations of the SQL Server database engine: pointer files, stored
 * settings, index checking and rebuilding, role-based record access, link resolution and the
 * structure version of the pointer tables. Each test builds a fresh engine and books definition
 * through DatabaseEngineTests.NewEngine and writes records with Write. Outcomes are checked
 * through hit counts from Hits, engine lookups or direct SQL. The index test damages an index by
 * deleting a row itself, then repairs it with IndexCheck and RebuildIndexes. The structure test
 * resets a static flag by reflection so the version is read again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelnemex.AddOn;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Database.IO;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Xunit;

namespace Pelnemex.Tests
{
    /// <summary>
    /// The collection attribute gives this class the SqlServerFixture shared by every class in the
    /// "SqlServer" collection, and xUnit runs the tests of one collection one after another.
    /// </summary>
    [Collection("SqlServer")]
    public class EngineMaintenanceTests
    {
        private readonly SqlServerFixture server;

        public EngineMaintenanceTests(SqlServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Writes a record with one title in occurrence 1 of tag ti. Priref is read only after
        /// WriteRecord, so callers get the number the record carries once written.
        /// </summary>
        private static int Write(DatabaseEngine engine, DatabaseInfo databaseInfo, string title)
        {
            var record = new PelnemexRecord(engine, databaseInfo);
            record["ti", 1] = title;
            engine.WriteRecord(record, null);
            return record.Priref;
        }

        /// <summary>
        /// Only the number of matches is needed here, so the hit count of a new Search is narrowed
        /// to int.
        /// </summary>
        private static int Hits(DatabaseEngine engine, DatabaseInfo databaseInfo, string query)
        {
            return (int)new Search(engine, databaseInfo, query).Hits;
        }

        [Fact]
        public void PointerFileIsWrittenReadSearchedAndDeleted()
        {
            DatabaseInfo databaseInfo;
            var engine = DatabaseEngineTests.NewEngine(server, out databaseInfo);
            var war = Write(engine, databaseInfo, "War");
            Write(engine, databaseInfo, "Peace");

            // Stores one hit, the War record, with no metadata. The cast of null to string picks
            // the PointerFileHit constructor that takes metadata as a string. The returned number
            // is used below to read, search and delete the file.
            int number = engine.WritePointerFile(databaseInfo.BaseName, 0, "title = war", "wars", "tester", new[] { new PointerFileHit(war, (string)null) });
            var read = engine.ReadPointerFile(databaseInfo, number, false);
            Assert.Equal("wars", ((PointerFile)read).Title);
            Assert.Equal(new[] { war }, read.HitList.Select(h => h.Priref));
            // Two records exist, but the query "pointer N" matches only the hits saved in pointer
            // file N, so it counts exactly one.
            Assert.Equal(1, Hits(engine, databaseInfo, "pointer " + number));

            engine.DeletePointerFile(databaseInfo, number);
            Assert.False(engine.PointerFileExists(databaseInfo.BaseName, number));
        }

        [Fact]
        public void SettingsAreWrittenReadAndDeleted()
        {
            DatabaseInfo databaseInfo;
            var engine = DatabaseEngineTests.NewEngine(server, out databaseInfo);
            engine.CheckSettingsTable();
            engine.WriteSettings("app", "books", "tester", "grid", new MemoryStream(new byte[] { 1, 2 }));
            // A second write under the same four keys replaces the first stream, so the read
            // returns just {3} and not {1, 2} or both.
            engine.WriteSettings("app", "books", "tester", "grid", new MemoryStream(new byte[] { 3 }));
            Assert.Equal(new byte[] { 3 }, ((MemoryStream)engine.ReadSettings("app", "books", "tester", "grid")).ToArray());
            engine.DeleteSettings("app", "books", "tester", "grid");
            // Once the entry is deleted, reading the same keys gives null rather than an empty
            // stream.
            Assert.Null(engine.ReadSettings("app", "books", "tester", "grid"));
        }

        [Fact]
        public void IndexCheckReportsAndRestoresAMissingKeyAndOrphanKeysAreRemoved()
        {
            DatabaseInfo databaseInfo;
            var engine = DatabaseEngineTests.NewEngine(server, out databaseInfo, DatabaseEngineTests.DateIndex);
            string folder = Path.GetDirectoryName(databaseInfo.FileName);
            var record = new PelnemexRecord(engine, databaseInfo);
            record["ti", 1] = "War";
            record["ti", 2] = "Peace";
            record["di", 1] = "2010-10-10";
            record["nu", 1] = "7";
            engine.WriteRecord(record, null);
            Write(engine, databaseInfo, "Anna");
            // Deleting the index row whose display term is War removes that record's title key
            // without going through the engine, so FindRecord by ti then finds nothing.
            engine.ExecuteNonQuery("delete from books_Index000 where displayterm = 'War'");
            Assert.Null(engine.FindRecord(databaseInfo, "ti", "war"));

            var errors = new List<Pelnemex.Constants.IndexErrorType>();
            // Covers tags ti and di of books. Run with these arguments, the check only reports: it
            // raises exactly one MissingIndexValue error and the key stays absent.
            var check = new IndexCheck(folder, new List<string> { "books" }, new List<string> { "ti", "di" }, 0, false, false);
            // Each reported error adds one entry. The arguments are cast to IndexErrorEventArgs to
            // reach the error type.
            check.IndexError += (sender, e) => errors.Add(((IndexErrorEventArgs)e).IndexErrorType);
            check.Run("tester", new Storage());
            Assert.Equal(Pelnemex.Constants.IndexErrorType.MissingIndexValue, Assert.Single(errors));
            Assert.Null(engine.FindRecord(databaseInfo, "ti", "war"));

            // A check built from just the folder, database and tag does restore the key, so each
            // of the three titles then has exactly one hit.
            new IndexCheck(folder, "books", "ti").Run("tester", new Storage());
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "war", "peace", "anna" }.Select(title => Hits(engine, databaseInfo, "title = " + title)));
            errors.Clear();
            // Running the reporting check again now raises no errors, which confirms the restore.
            check.Run("tester", new Storage());
            Assert.Empty(errors);

            var messages = new List<string>();
            // The rebuild passes if no message starts with "Exception" and the War key can still
            // be found afterwards.
            var rebuild = new RebuildIndexes(folder);
            rebuild.MessageOccurred += (sender, e) => messages.Add(e.Value);
            rebuild.Run(new Storage(), "tester");
            Assert.DoesNotContain(messages, m => m.StartsWith("Exception"));
            Assert.NotNull(engine.FindRecord(databaseInfo, "ti", "war"));

            // a record indexed anew loses the keys of its old number
            record["nu", 1] = "9";
            // The new XML goes to the data column first, and ReIndex runs as a separate step.
            // Number 7 then has 0 hits and 9 has 1, so reindexing drops the old key as well as
            // adding the new one.
            engine.UpdateDataColumn(databaseInfo, record.Xml, record.Priref);
            engine.ReIndex(record, null);
            Assert.Equal(new[] { 0, 1 }, new[] { "7", "9" }.Select(number => Hits(engine, databaseInfo, "number = " + number)));

            // Deleting every row of the books table directly leaves its keys behind in the index
            // tables. RemoveOrphanKeys must clear all of them, so count(*) on books_Index000 comes
            // back as 0.
            engine.ExecuteNonQuery("delete from books");
            engine.RemoveOrphanKeys(databaseInfo);
            Assert.Equal(0, Convert.ToInt32(engine.ExecuteScalar("select count(*) from books_Index000")));
        }

        [Fact]
        public void AccessIsAnsweredByRoleFromTheRecordAccessTable()
        {
            DatabaseInfo databaseInfo;
            var engine = DatabaseEngineTests.NewEngine(server, out databaseInfo);
            // The role field (text, 20) and rights field (integer, 2) are named as the
            // authorization user and rights tags. SeparateTables makes the engine answer access
            // questions from the record access table.
            databaseInfo.AddField(FieldTypeEnum.Text, "us", "role", 20);
            databaseInfo.AddField(FieldTypeEnum.Integer, "ri", "rights", 2);
            databaseInfo.AuthorizationType = AuthorizationType.SeparateTables;
            databaseInfo.AuthorizationUserTag = "us";
            databaseInfo.AuthorizationRightsTag = "ri";
            var record = new PelnemexRecord(engine, databaseInfo);
            record["ti", 1] = "War";
            record["us", 1] = "editors";
            record["ri", 1] = "3";
            record["us", 2] = "guests";
            record["ri", 2] = "0";
            engine.WriteRecord(record, null);

            // With default access Full, only the editors role, with rights 3, gets true. The
            // guests role (rights 0) and a role with no entry both get false. ReadRecord without a
            // role then throws NoRecordReadAccessException.
            databaseInfo.AuthorizationDefaultAccess = AccessType.Full;
            Assert.Equal(new[] { true, false, false }, new[] { "editors", "guests", "others" }.Select(role => engine.HasAccess(databaseInfo, record.Priref, role)));
            Assert.Throws<NoRecordReadAccessException>(() => engine.ReadRecord(databaseInfo, record.Priref));
            // With default Read, the unlisted role becomes true while guests, listed with rights
            // 0, stays false. An explicit entry therefore outranks the default.
            databaseInfo.AuthorizationDefaultAccess = AccessType.Read;
            Assert.Equal(new[] { true, false, true }, new[] { "editors", "guests", "others" }.Select(role => engine.HasAccess(databaseInfo, record.Priref, role)));
        }

        [Fact]
        public void LinksAreResolvedAndAMissingTargetIsReported()
        {
            DatabaseInfo databaseInfo;
            var engine = DatabaseEngineTests.NewEngine(server, out databaseInfo);
            // NewPeople builds a second definition beside books, and its tables must exist before
            // a person can be written.
            var people = DatabaseEngineTests.NewPeople(databaseInfo);
            engine.CreateTables(people, false);
            var person = new PelnemexRecord(engine, people);
            person["na", 1] = "Tolstoy";
            engine.WriteRecord(person, null);

            var author = (FieldInfo)databaseInfo.FindFieldInfo("au");
            // The author field links to people through its physical path with the extension
            // removed.
            author.LinkedDatabase = Path.ChangeExtension(people.PhysicalPath, null);
            var record = new PelnemexRecord(engine, databaseInfo);
            record["ti", 1] = "War";
            record["au", 1] = "Tolstoy";
            // The call returns 1, one value resolved, and puts the person's priref into occurrence
            // 1 of lr as text.
            Assert.Equal(1, engine.ResolveUnresolvedData(record, author, false));
            Assert.Equal(person.Priref.ToString(), record["lr", 1]);

            // Reference 99 matches no people record, so CheckLinkRefs raises UnresolvedLink
            // exactly once, carrying 99.
            record["lr", 2] = "99";
            engine.WriteRecord(record, null);
            var unresolved = new List<int>();
            engine.UnresolvedLink += (sender, e) => unresolved.Add(e.Priref);
            engine.CheckLinkRefs(databaseInfo, record, new List<FieldInfo> { author }, true, "tester");
            Assert.Equal(new[] { 99 }, unresolved);
            // Called with true, the check also leaves the stored record with the person's priref
            // as its only non-empty lr value.
            Assert.Equal(new[] { person.Priref.ToString() }, engine.ReadRecord(databaseInfo, record.Priref).Select("lr").Select(f => f.Data).Where(d => d.Length > 0));
        }

        [Fact]
        public void StructureVersionFollowsTheColumnsAddedThroughTheEngine()
        {
            DatabaseInfo databaseInfo;
            var engine = DatabaseEngineTests.NewEngine(server, out databaseInfo);
            string hitList = engine.PointerFileHitListTableName("books");
            // Dropping the metadata column returns the hit-list table to an older layout.
            engine.ExecuteNonQuery("alter table " + hitList + " drop column metadata");
            // The version is read once a process (a static of the engine); read it anew for this older structure.
            typeof(DatabaseEngineBase).GetField("SqlStructureVersionChecked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // A new engine created after the flag reset reads the version again and reports
            // PointerTableHasCreationModificationDate.
            var older = (DatabaseEngine)DatabaseEngine.CreateDatabaseEngine(databaseInfo, "tester");
            Assert.Equal(SqlStructureVersionEnum.PointerTableHasCreationModificationDate, older.GetSqlStructureVersion("books"));
            Assert.False(older.ColumnExists(hitList, "metadata"));
            // AddMetaDataColumn puts the column back. After a second reset, the version reads as
            // PointerHitListTableHasMetaData.
            older.AddMetaDataColumn("books");
            Assert.True(older.ColumnExists(hitList, "metadata"));

            // The hits of a pointer file keep their metadata in this structure.
            typeof(DatabaseEngineBase).GetField("SqlStructureVersionChecked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Assert.Equal(SqlStructureVersionEnum.PointerHitListTableHasMetaData, older.GetSqlStructureVersion("books"));
            // A hit written with a metadata string under this structure comes back unchanged
            // through MetaData.ToString().
            int marked = older.WritePointerFile("books", 0, "title = war", "marked", "tester", new[] { new PointerFileHit(Write(older, databaseInfo, "War"), "<m>x</m>") });
            Assert.Equal("<m>x</m>", older.ReadPointerFile(databaseInfo, marked, false).HitList.Single().MetaData.ToString());
        }
    }
}
