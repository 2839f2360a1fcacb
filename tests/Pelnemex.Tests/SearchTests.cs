/*
 * Runs engine searches over a small library built by Library: three books, one person, and integer
 * indexes on priref and on the link reference. Books get prirefs in write order: War is 1, Peace
 * is 2, and the record titled Anna and War is 3. The tests compare the prirefs a query returns,
 * their sort order, facet counts, and the terms offered by autocomplete and index scans.
 */
using System;
using System.IO;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Xunit;

namespace Pelnemex.Tests
{
    [Collection("SqlServer")]
    public class SearchTests
    {
        private readonly SqlServerFixture server;

        public SearchTests(SqlServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Books War (7, by Tolstoy, 1999-12-31), Peace (12, 1969-07-20) and Anna, also titled War (20, by Tolstoy, 2000-01-10)
        /// written through the engine;
        /// people (name na, indexed; birth date bd) beside books in the same catalog, prirefs (the primary index) and links indexed.
        /// </summary>
        private DatabaseEngine Library(out DatabaseInfo books)
        {
            DatabaseInfo people = null;
            // The callback adds an integer index on %0 and one on lr, adds the date index and sets
            // the author link folder. It also builds the people definition, which is captured so
            // its tables can be created once the engine exists.
            var engine = DatabaseEngineTests.NewEngine(server, out books, b =>
            {
                b.NewIndex(b, IndexType.Integer).IndexTags[0].Text = "%0";
                b.NewIndex(b, IndexType.Integer).IndexTags[0].Text = "lr";
                DatabaseEngineTests.DateIndex(b);
                string folder = Path.GetDirectoryName(b.PhysicalPath);
                ((FieldInfo)b.FindFieldInfo("au")).LinkedDirectory = folder;
                people = DatabaseEngineTests.NewPeople(b);
            });
            engine.CreateTables(people, false);
            var tolstoy = new PelnemexRecord(engine, people);
            tolstoy["na", 1] = "Tolstoy";
            engine.WriteRecord(tolstoy, null);
            // Each entry packs title(s)/number/link/date. Titles split on '+' become separate
            // occurrences. Peace has an empty link segment, so its lr is set to an empty string.
            foreach (var book in new[] { "War/7/1/1999-12-31", "Peace/12//1969-07-20", "Anna+War/20/1/2000-01-10" })
            {
                string[] values = book.Split('/');
                var record = new PelnemexRecord(engine, books);
                string[] titles = values[0].Split('+');
                for (int i = 0; i < titles.Length; i++)
                {
                    record["ti", i + 1] = titles[i];
                }
                record["nu", 1] = values[1];
                record["lr", 1] = values[2];
                record["di", 1] = values[3];
                engine.WriteRecord(record, null);
            }
            return engine;
        }

        /// <summary>
        /// The prirefs keep the order the search returns them in, so the assertions check order as
        /// well as membership.
        /// </summary>
        private static int[] Prirefs(DatabaseEngine engine, DatabaseInfo databaseInfo, string query)
        {
            return new Search(engine, databaseInfo, query).PrirefList.Cast<int>().ToArray();
        }

        [Fact]
        public void SearchFindsThePrirefsOfFieldsCombinationsRangesPrirefsAndLinks()
        {
            DatabaseInfo books;
            var engine = Library(out books);

            Assert.Equal(new[] { 2 }, Prirefs(engine, books, "title = peace"));
            Assert.Equal(new[] { 1, 2 }, Prirefs(engine, books, "title = peace or number = 7"));
            // Numbers 12 and 20 pass the range, and the not clause removes Peace, which leaves
            // record 3.
            Assert.Equal(new[] { 3 }, Prirefs(engine, books, "number > 10 and not title = peace"));
            // The hyphen reads as "war and not anna". Record 3 holds both titles, so only record 1
            // remains.
            Assert.Equal(new[] { 1 }, Prirefs(engine, books, "title = war-anna"));
            // Both bounds are inclusive: 7 and 12 match, 20 does not.
            Assert.Equal(new[] { 1, 2 }, Prirefs(engine, books, "number >= 7 and number <= 15"));
            Assert.Equal(new[] { 3 }, Prirefs(engine, books, "priref = 3"));
            // The author search goes through the link: records 1 and 3 both carry lr 1, the one
            // person.
            Assert.Equal(new[] { 1, 3 }, Prirefs(engine, books, "author = tolstoy"));
            Assert.Equal(new[] { 1 }, Prirefs(engine, books, "iso_date = '1999-12-31'"));
            // The comparison is strict, so record 1, whose date equals the bound, is left out.
            Assert.Equal(new[] { 3 }, Prirefs(engine, books, "iso_date > '1999-12-31'"));

            var search = new Search(engine, books, "title = war or title = anna");
            var records = search.GetResultRecordList(PelnemexXmlType.Grouped);
            // The records come in priref order, and each gives its first title: War for record 1,
            // Anna for record 3.
            Assert.Equal(new[] { "War", "Anna" }, records.Cast<IPelnemexRecord>().Select(r => r["ti", 1]));
            Assert.Equal(3, engine.CountRecords(books));
        }

        [Fact]
        public void SortOrdersTheHitsByTheSortField()
        {
            DatabaseInfo books;
            var engine = Library(out books);

            // By title, record 3 comes first because its first title Anna sorts before Peace and
            // War. By number descending the order is 20, 12, 7. By date descending, record 2,
            // which has the earliest date, comes last.
            Assert.Equal(new[] { 3, 2, 1 }, Prirefs(engine, books, "number > 0 sort title"));
            Assert.Equal(new[] { 3, 2, 1 }, Prirefs(engine, books, "number > 0 sort number descending"));
            Assert.Equal(new[] { 3, 1, 2 }, Prirefs(engine, books, "iso_date > '1900-01-01' sort iso_date descending"));
        }

        [Fact]
        public void FacetsCountTheValuesOfAFieldInTheResultSet()
        {
            DatabaseInfo books;
            var engine = Library(out books);

            // War counts 2 because it appears in records 1 and 3, and it is the first facet
            // returned.
            var all = new Search(engine, books, "number > 0", facets: new[] { "title" }).FacetList["title"].Cast<Facet>().ToList();
            Assert.Equal("War", all[0].Term);
            Assert.Equal(new[] { "Anna 1", "Peace 1", "War 2" }, all.Select(f => f.Term + " " + f.Count).OrderBy(f => f));
            // Restricted to numbers above 10 (records 2 and 3), War counts once.
            var some = new Search(engine, books, "number > 10", facets: new[] { "title" }).FacetList["title"].Cast<Facet>();
            Assert.Equal(new[] { "Anna 1", "Peace 1", "War 1" }, some.Select(f => f.Term + " " + f.Count).OrderBy(f => f));
        }

        [Fact]
        public void AutocompleteAndScanListTheTermsOfLocalAndLinkedIndexes()
        {
            DatabaseInfo books;
            var engine = Library(out books);
            var title = books.FindFieldInfo("ti");
            var author = books.FindFieldInfo("au");

            // Autocomplete offers War once even though two records hold it.
            Assert.Equal(new[] { "War" }, engine.Autocomplete(books, "title", "wa").Cast<AutoCompleteObject>().Select(a => a.Term));
            Assert.Equal(new[] { "Tolstoy" }, engine.Autocomplete(books, "author", "tol").Cast<AutoCompleteObject>().Select(a => a.Term));
            // Scanning from "b" skips Anna and lists a key per record, so War appears twice after
            // Peace.
            var local = (ScanResult)engine.ScanLocalIndex(title, title.PreferredIndex, "b", 1, 10, "", null);
            Assert.Equal(new[] { "Peace", "War", "War" }, local.KeyList.Select(k => k.Key));
            // ScanRemoteIndex reads the linked people index for the author field.
            var remote = (ScanResult)engine.ScanRemoteIndex(author, author.PreferredIndex, "t", 1, 10, "", null);
            Assert.Equal(new[] { "Tolstoy" }, remote.KeyList.Select(k => k.Key));
        }
    }
}
