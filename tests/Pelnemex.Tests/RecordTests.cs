/*
 * Tests PelnemexRecord built from XML and through its indexer. A record's Xml read back gives the
 * same priref, occurrences and values. PelnemexRecordList in grouped form writes records in both
 * XML and JSON, with fields named by their names. A pointer file added to a list gives its title
 * and hits in JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Pelnemex.Constants;
using Pelnemex.Record;
using Pelnemex.Setup;
using Pelnemex.Xml;
using Xunit;

namespace Pelnemex.Tests
{
    public class RecordTests
    {
        [Fact]
        public void RecordsWithOccurrencesGiveTheirXmlAndTheListsXmlAndJson()
        {
            var database = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "books");
            // The record is built from XML that has a priref and two occurrences of ti.
            var read = new PelnemexRecord(database,
                "<record priref=\"7\"><field tag=\"ti\" occ=\"1\">First</field><field tag=\"ti\" occ=\"2\">Second</field><field tag=\"nu\" occ=\"1\">42</field></record>");
            var set = new PelnemexRecord(database) { Priref = 8 };
            set["ti", 1] = "Third";
            // The indexer without an occurrence sets the value that the list shows as number.
            set["nu"] = "3";

            // The record's xml is read back as it was written.
            var again = new PelnemexRecord(database, read.Xml);
            Assert.Equal(7, again.Priref);
            Assert.Equal(2, again.RepCount("ti"));
            Assert.Equal(new[] { "ti 1 First", "ti 2 Second", "nu 1 42" },
                XElement.Parse(read.Xml).Elements("field").Select(f => f.Attribute("tag").Value + " " + f.Attribute("occ").Value + " " + f.Value));
            Assert.Equal("Second", again["ti", 2]);
            // a record is its own enumerator of fields: an enumeration left early starts anew
            read.First();
            Assert.Equal(3, read.Count());

            var list = new PelnemexRecordList(PelnemexXmlType.Grouped);
            list.AddRecord(read);
            list.AddRecord(set);
            // In grouped XML the records sit under recordList, and their fields are named by field
            // name (title, number) rather than tag.
            var records = XElement.Parse(list.ToXml()).Element("recordList").Elements("record").ToList();
            Assert.Equal(new[] { "7", "8" }, records.Select(r => r.Attribute("priref").Value));
            Assert.Equal(new[] { "First", "Second" }, records[0].Elements("title").Select(t => t.Value));
            Assert.Equal("3", records[1].Element("number").Value);

            // ToJson gives a member without the outer braces, so braces are added before parsing.
            var json = JObject.Parse("{" + list.ToJson() + "}")["pelnemexJSON"];
            // hits counts the two records added to the list.
            Assert.Equal(2, (int)json["diagnostic"]["hits"]);
            var first = json["recordList"][0];
            Assert.Equal("7", (string)first["@priref"]);
            // A repeated field becomes an array of strings, while set's single title is a plain
            // string.
            Assert.Equal(new[] { "First", "Second" }, first["title"].Values<string>());
            Assert.Equal("Third", (string)json["recordList"][1]["title"]);

            var pointerFiles = new PelnemexRecordList(PelnemexXmlType.Grouped);
            var pointerFile = new PointerFile(database, "ann") { Title = "novels" };
            pointerFile.LoadHits(new List<int> { 3, 7 });
            pointerFiles.AddPointerFile(pointerFile);
            var listed = JObject.Parse("{" + pointerFiles.ToJson() + "}")["pelnemexJSON"]["recordList"][0];
            Assert.Equal("novels", (string)listed["title"]);
            // The pointer file's hit prirefs are given as strings, in the order they were loaded.
            Assert.Equal(new[] { "3", "7" }, listed["hit"].Values<string>());
        }
    }
}
