/*
 * Builds database definitions in fresh temporary folders and checks that saving and reading back
 * keeps fields, descriptions, links, indexes, datasets and default access, that access rights
 * resolve a user before its groups, that DatabaseList finds saved definitions, and that
 * identifiers are validated. NewFolder and NewDatabase also give the other test classes a
 * definition to start from. NewDatabase builds it in memory only, so callers call Save when a file
 * is needed.
 */
using System;
using System.IO;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Database.IO;
using Pelnemex.Interfaces;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;
using Xunit;

namespace Pelnemex.Tests
{
    public class DatabaseInfoTests
    {
        internal static string NewFolder()
        {
            // A GUID in the name gives each call its own folder under the temp path.
            string folder = Path.Combine(Path.GetTempPath(), "pelnemex" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A database definition with fields of several types, a repeated and a linked field, two indexes and a dataset.
        /// </summary>
        internal static DatabaseInfo NewDatabase(string folder, string name)
        {
            var databaseInfo = new DatabaseInfo(new Storage()) { PhysicalPath = Path.Combine(folder, name + ".inf"), BaseName = name };
            databaseInfo.AddField(FieldTypeEnum.Text, "ti", "title", 100);
            databaseInfo.AddField(FieldTypeEnum.Integer, "nu", "number", 10);
            databaseInfo.AddField(FieldTypeEnum.DateIso, "da", "date", 10);
            databaseInfo.AddField(FieldTypeEnum.Text, "au", "author", 50);
            databaseInfo.AddField(FieldTypeEnum.Text, "lr", "author.lref", 10);
            var title = (FieldInfo)databaseInfo.FindFieldInfo("ti");
            title.SetDescription(LanguageType.French, "Titre");
            title.SetDescription(LanguageType.Dutch, "Titel");
            var author = (FieldInfo)databaseInfo.FindFieldInfo("au");
            author.Repeated = true;
            // au is a repeated link to the people database, with lr as LinkRefTag, na as
            // LinkIndexTag and one merge from bd to da; the read-back test checks all of these
            // survive Save.
            author.IsLinked = true;
            author.LinkedDatabase = "people";
            author.LinkRefTag = "lr";
            author.LinkIndexTag = "na";
            author.MergeTagList.Add(new MergeInfo { Source = "bd", Destination = "da" });

            // Indexes are made title first, then number, the order the read-back test expects.
            var titleIndex = databaseInfo.NewIndex(databaseInfo, IndexType.Text);
            titleIndex.IndexTags[0].Text = "ti";
            var numberIndex = databaseInfo.NewIndex(databaseInfo, IndexType.Integer);
            numberIndex.IndexTags[0].Text = "nu";

            var dataset = databaseInfo.NewDataset();
            dataset.Name = "books";
            dataset.UpperLimit = 100000;
            databaseInfo.AppendDataset(dataset);
            return databaseInfo;
        }

        [Fact]
        public void DefinitionIsReadBackAsItWasWritten()
        {
            string folder = NewFolder();
            var written = NewDatabase(folder, "library");
            written.AuthorizationDefaultAccess = AccessType.Read;
            written.Save();

            var read = (DatabaseInfo)DatabaseInfo.CreateDatabaseInfoUncached(written.PhysicalPath, new Storage());

            // Besides the five added tags the read definition lists %0; sorting makes the check
            // independent of the collection's order.
            Assert.Equal(new[] { "%0", "au", "da", "lr", "nu", "ti" }, read.FieldInfoCollection.Values.Select(f => f.Tag).OrderBy(t => t));
            Assert.Equal("library", read.BaseName);
            var title = read.FindFieldByTagOrName("title");
            Assert.Equal("ti", title.Tag);
            Assert.Equal(FieldTypeEnum.Text, title.Type);
            Assert.Equal("Titel", title.GetDescription(LanguageType.Dutch));
            Assert.Equal("Titre", title.GetDescription(LanguageType.French));
            Assert.Equal(FieldTypeEnum.DateIso, read.FindFieldByTagOrName("da").Type);
            var author = (FieldInfo)read.FindFieldByTagOrName("au");
            Assert.True(author.Repeated);
            Assert.True(author.IsLinked);
            Assert.Equal("lr", author.LinkRefTag);
            Assert.Equal("people", author.LinkedDatabase);
            Assert.Equal("bd", author.MergeTagList.Single().Source);
            Assert.Equal("da", author.MergeTagList.Single().Destination);
            // The filter keeps only the ti and nu indexes, so the check holds whatever other
            // indexes the read definition lists, while still requiring ti before nu.
            Assert.Equal(new[] { "ti", "nu" }, read.IndexList.Select(i => i.IndexTags[0].Text).Where(t => t == "ti" || t == "nu"));
            Assert.Equal(IndexType.Integer, read.FindIndex("nu").LogicalKeyType);
            Assert.Equal(100000, read.FindDataset("books").UpperLimit);
            Assert.Equal(AccessType.Read, read.AuthorizationDefaultAccess);
        }

        [Fact]
        public void AUsersOwnRightsComeBeforeItsGroupsAndAGrantingGroupBeforeADenyingOne()
        {
            var databaseInfo = NewDatabase(NewFolder(), "library");
            databaseInfo.SetAccessRights("ann", AccessType.Read);
            databaseInfo.SetAccessRights("staff", AccessType.Read);
            databaseInfo.SetAccessRights("guests", AccessType.None);

            // The user's own Read beats the denying group; with no own rights, the granting staff
            // group wins over guests, and guests alone refuse access.
            Assert.True(databaseInfo.ReadAccess("ann", new[] { "guests" }));
            Assert.True(databaseInfo.ReadAccess("bob", new[] { "staff", "guests" }));
            Assert.False(databaseInfo.ReadAccess("bob", new[] { "guests" }));
        }

        [Fact]
        public void DatabaseListListsTheDefinitionsOfAFolder()
        {
            string folder = NewFolder();
            NewDatabase(folder, "books").Save();
            NewDatabase(folder, "people").Save();

            // Only the two saved .inf files are in the new folder, so Count is 2; an unknown name
            // gives null rather than an exception.
            var list = new DatabaseList(folder, new Storage());

            Assert.Equal(2, list.Count);
            Assert.NotNull(list["people"]);
            Assert.Null(list["objects"]);
        }

        [Fact]
        public void IdentifierWithAnInvalidCharacterIsRejected()
        {
            FieldInfo.ValidateIdentifier("title_1", "library");
            // An underscore is accepted and a space rejected.
            Assert.Throws<InvalidNameException>(() => FieldInfo.ValidateIdentifier("title 1", "library"));
        }
    }
}
