using System;
using System.IO;
using System.Linq;
using Pelnemex.Database;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Xunit;

namespace Pelnemex.Tests
{
    [Collection("SqlServer")]
    public class EngineMaintenanceTests
    {
        private readonly SqlServerFixture server;

        public EngineMaintenanceTests(SqlServerFixture server)
        {
            this.server = server;
        }

        private static int Write(DatabaseEngine engine, DatabaseInfo databaseInfo, string title, string number = null)
        {
            var record = new PelnemexRecord(engine, databaseInfo);
            record["ti", 1] = title;
            if (number != null)
            {
                record["nu", 1] = number;
            }
            engine.WriteRecord(record, null);
            return record.Priref;
        }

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

            int number = engine.WritePointerFile(databaseInfo.BaseName, 0, "title = war", "wars", "tester", new[] { new PointerFileHit(war, (string)null) });
            var read = engine.ReadPointerFile(databaseInfo, number, false);
            Assert.Equal("wars", ((PointerFile)read).Title);
            Assert.Equal(new[] { war }, read.HitList.Select(h => h.Priref));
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
            engine.WriteSettings("app", "books", "tester", "grid", new MemoryStream(new byte[] { 3 }));
            Assert.Equal(new byte[] { 3 }, ((MemoryStream)engine.ReadSettings("app", "books", "tester", "grid")).ToArray());
            engine.DeleteSettings("app", "books", "tester", "grid");
            Assert.Null(engine.ReadSettings("app", "books", "tester", "grid"));
        }
    }
}
