using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Setup.Helper.Extensions;
using Xunit;

namespace Pelnemex.Tests
{
    public class SetupHelperTests
    {
        [Fact]
        public void DocumentationXmlOfADatabaseDefinitionListsItsFieldsAndIndexes()
        {
            var xml = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library").ToXml();

            Assert.Equal("library", (string)xml.Attribute("name"));
            var fields = xml.Element("field-list").Elements("field").ToDictionary(f => (string)f.Element("tag"));
            Assert.Equal(new[] { "au", "da", "lr", "nu", "ti" }, fields.Keys.OrderBy(t => t));
            Assert.Equal("Titre", fields["ti"].Element("name-list").Elements("field-name").Single(n => (int)n.Attribute("language") == (int)LanguageType.French).Value);
            Assert.Equal("DateIso", (string)fields["da"].Element("type").Attribute("name"));
            Assert.Equal("True", (string)fields["au"].Element("repeated"));
            Assert.Equal("lr", (string)fields["au"].Element("link-info").Element("forwardreferencetag"));
            var indexes = xml.Element("index-list").Elements("index").ToDictionary(i => (string)i.Element("index-tag-list").Element("tag"));
            Assert.Equal(new[] { "nu", "ti" }, indexes.Keys.OrderBy(t => t));
            Assert.Equal("Integer", (string)indexes["nu"].Element("type").Attribute("name"));
            Assert.Equal("books", (string)xml.Element("dataset-list").Element("dataset").Element("name"));
        }
    }
}
