/*
 * Runs the ValidateDatabase program in the test process against definitions stored on the
 * fixture's SQL Server and checks its console report. The test writes records to books and then
 * changes the definition so that they no longer match: a dropped field, a field no longer repeated
 * and an unknown merge destination. It then checks a plain run over the folder, a "fix" run that
 * writes a log, and a "check" run after one record's data is corrupted.
 */
using System;
using System.IO;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Database.IO;
using Pelnemex.Record;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Xunit;

namespace Pelnemex.Tests
{
    /// <summary>
    /// The collection hands in the shared fixture, and xUnit does not run tests of one collection
    /// in parallel with each other.
    /// </summary>
    [Collection("SqlServer")]
    public class ValidateDatabaseTests
    {
        private readonly SqlServerFixture fixture;

        public ValidateDatabaseTests(SqlServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static string Run(params string[] args)
        {
            // Console output is process-wide, so the old writer is put back in finally even if the
            // program throws.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The program is found by assembly name, and its args are wrapped in one object
                // array because Main takes a single string[] parameter.
                System.Reflection.Assembly.Load("ValidateDatabase").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ValidatorReportsTagsOccurrencesAndMergeTagsAndFixAddsProvisionalFields()
        {
            // Both definitions share one folder, so a run on the folder visits both.
            string folder = DatabaseInfoTests.NewFolder();
            var books = DatabaseInfoTests.NewDatabase(folder, "books");
            var people = DatabaseInfoTests.NewDatabase(folder, "people");
            foreach (var database in new[] { books, people })
            {
                database.DataSourceType = DataSourceType.SqlServerStorage;
                database.ServerName = fixture.ServerName;
                database.DsnName = "validate";
                database.UserId = database.Password = "sa";
            }
            // people has no records, so its run only reports Started and Completed.
            people.AddField(FieldTypeEnum.Text, "bd", "birth", 10);
            people.Save();
            var author = (FieldInfo)books.FindFieldInfo("au");
            author.LinkedDirectory = folder;
            // xx is no field of books, which gives the "Unknown merge destination tags" report.
            author.MergeTagList.Add(new MergeInfo { Source = "ti", Destination = "xx" });
            // zz exists only so the records can be written with it, and it is removed from the
            // definition again below.
            books.AddField(FieldTypeEnum.Text, "zz", "dropped", 10);
            var engine = DatabaseEngine.CreateDatabaseEngine(books, "tester");
            ((DatabaseEngine)engine).CreateTables(books, true);
            var first = new PelnemexRecord(books);
            first["ti", 1] = "One";
            first["ti", 2] = "Two";
            first["zz"] = "?";
            engine.WriteRecord(first, null);
            var second = new PelnemexRecord(books);
            second["nu"] = "3";
            second["zz"] = "!";
            engine.WriteRecord(second, null);
            // The records keep the tag of a field the definition no longer has and two occurrences of one no longer repeated.
            books.FieldInfoCollection.Remove(books.FindFieldInfo("zz"));
            ((FieldInfo)books.FindFieldInfo("ti")).Repeated = false;
            // The definition is saved after the changes, so the program reads the altered one
            // against the old records.
            books.Save();

            Assert.Equal("Invalid number of arguments; expected data folder", Run().Trim());
            Assert.Contains("Exception on data path", Run(Path.Combine(folder, "missing")));
            // Removing "\r" lets the newline-based expected text match on any platform.
            var output = Run(folder).Replace("\r", "");
            Assert.Contains("Started: people\nCompleted: people\n", output);
            // zz counts 2 because each record has it once, ti counts 2 from the first record's two
            // occurrences, and nu counts 1 from the second record.
            Assert.Contains("Started: books\nUnknown merge destination tags:\nxx\nInvalid occurrence 2 in record 1, tag ti: 'Two'\n" +
                "Unknown tags:\nzz\nTag count in record (invalid tags)\nzz: 2\nTag count in record (valid tags)\nti: 2\nnu: 1\nCompleted: books", output);

            string log = Path.Combine(folder, "fix.log");
            // Limited to books and given a log path, so the log must equal the console output.
            var fixOutput = Run(folder, "books", "fix", log);
            Assert.DoesNotContain("people", fixOutput);
            Assert.Equal(fixOutput, File.ReadAllText(log));
            // The unknown tags are fields now, so a next run no longer reports them.
            var fixedBooks = DatabaseInfo.CreateDatabaseInfoUncached(books.PhysicalPath, new Storage());
            // Reloaded uncached, so the fields that fix wrote to the file are read instead of a
            // held copy.
            Assert.Equal("provisional_field_for_zz", fixedBooks.FindFieldByTagOrName("zz").Name);
            Assert.Equal("provisional_field_for_xx", fixedBooks.FindFieldByTagOrName("xx").Name);

            // A record that is no XML is reported, and the records after it are still checked.
            ((DatabaseEngine)engine).ExecuteNonQuery("update books set data = 'no xml' where priref = " + first.Priref);
            output = Run(folder, "books", "check", Path.Combine(folder, "check.log")).Replace("\r", "");
            // The first record's data is no longer XML, so it is reported as an exception.
            Assert.Contains("Exception in database 'books' after record 0", output);
            // The second record is still counted after the failing one.
            Assert.Contains("Tag count in record (valid tags)\nnu: 1\n", output);
        }
    }
}
