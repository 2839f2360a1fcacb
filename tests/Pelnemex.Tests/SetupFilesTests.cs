/*
 * Setup files are written through Storage, saved, read again from their paths and compared with
 * what was set. The files tested are applications, screens, circulation setup, export and import
 * jobs, pointer files, record lock files, new index files, JSON of definitions and screens, and
 * text files. Clone tests check that a copy's lists are separate from the original's. Parallel
 * test runs are switched off for the whole assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Database.IO;
using Pelnemex.Setup;
using Pelnemex.Setup.AdCirc;
using Pelnemex.Setup.Cbf;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Application;
using Pelnemex.Setup.ExportJob;
using Pelnemex.Setup.ImportJob;
using Pelnemex.Setup.Screen;
using Pelnemex.Setup.Serialization;
using Xunit;

// PelnemexFileIO reads strings through one static StringBuilder: the tests that read setup files run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelnemex.Tests
{
    public class SetupFilesTests
    {
        [Fact]
        public void ApplicationIsReadBackAsItWasWritten()
        {
            string path = Path.Combine(DatabaseInfoTests.NewFolder(), "app.pbk");
            var written = new ApplicationInfo(new Storage()) { PhysicalPath = path };
            var source = new DataSourceInfo { Directory = "data", DatabaseName = "books" };
            source.TextList[0].Text = "Books";
            var method = new MethodInfo { IndexTag = "ti" };
            method.TextList[0].Text = "Title";
            source.AppendMethod(method);
            var output = new OutputInfo { Template = "list.xsl" };
            source.AppendOutputJob(output);
            // A friendly database is given as a path relative to the application and paired with
            // its search screen.
            source.AppendFriendlyDatabase(new FriendlyDatabaseInfo { DatabasePath = "data\\people", SearchScreen = "people.fmt" });
            var task = new TaskInfo { ScreenName = "check.fmt" };
            task.TextList[0].Text = "Check";
            source.AppendTaskInfo(task);
            written.AppendDataSource(source);
            written.AppendUser(new UserInfo("ann", "staff"));
            written.Save();

            var read = new ApplicationInfo(path, new Storage());

            var books = read.DataSourceList.Single(d => d.DatabaseName == "books");
            Assert.Equal("data", books.Directory);
            Assert.Equal("Books", books.TextList[0].Text);
            Assert.Equal("ti", books.MethodList.Single().IndexTag);
            Assert.Equal("list.xsl", books.OutputJobList.Single().Template);
            Assert.Equal("people.fmt", books.FriendlyDatabaseList.Single().SearchScreen);
            Assert.Equal("staff", read.UserList.Single().Role);
            // TaskList items must be cast to TaskInfo, and the task is picked out by its screen
            // name.
            Assert.Equal("Check", ((TaskInfo)books.TaskList.Single(t => ((TaskInfo)t).ScreenName == "check.fmt")).TextList[0].Text);

            // a copy's output job has requested fields of its own
            var copy = (DataSourceInfo)books.Clone();
            copy.OutputJobList.Single().RequestedFields.Add(new Pelnemex.Setup.TagInfo { Tag = "ti" });
            Assert.Empty(books.OutputJobList.Single().RequestedFields);
        }

        [Fact]
        public void ScreenIsReadBackAsItWasWritten()
        {
            string path = Path.Combine(DatabaseInfoTests.NewFolder(), "books.fmt");
            var written = new ScreenInfo(new Storage()) { PhysicalPath = path, HelpKey = "books" };
            var field = written.CreateField();
            field.Tag = "ti";
            field.TextRow = 2;
            field.DataColumn = 20;
            field.TextList[0].Text = "Title";
            field.TextList[1].Text = "Titel";
            written.Save();

            var read = new ScreenInfo(path, new Storage());

            Assert.Equal("books", read.HelpKey);
            // The screen's own titles were never set, yet reading gives a default text for each of
            // the first two languages.
            Assert.Equal("New screen", read.TextList[0].Text);
            Assert.Equal("Nieuw scherm", read.TextList[1].Text);
            var title = read.FieldList.Cast<ScreenFieldInfo>().Single();
            Assert.Equal("ti", title.Tag);
            Assert.Equal(2, title.TextRow);
            Assert.Equal(20, title.DataColumn);
            // The second language text of the field is kept apart from the first.
            Assert.Equal("Titel", title.TextList[1].Text);

            // a copy of a field has condition lists of its own
            var copy = (ScreenFieldInfo)title.Clone();
            copy.SuppressConditionsList.Add(new FieldConditionInfo());
            copy.ReadOnlyConditionsList.Add(new FieldConditionInfo());
            Assert.Empty(title.SuppressConditionsList);
            Assert.Empty(title.ReadOnlyConditionsList);
        }

        [Fact]
        public void CirculationSetupIsReadBackAsItWasWritten()
        {
            string path = Path.Combine(DatabaseInfoTests.NewFolder(), "adcirc.pbk");
            var written = new AdCircInfo(new Storage()) { PhysicalPath = path };
            // Only the first statistics tag is set. The seventh reads back as co without being
            // set.
            written.Statistics.TagList[0].Tag = "sl";
            var library = new LibraryInfo("main", 1);
            library.Add(new OpeningTimeInfo(Days.Sunday, 0, 0, 0));
            // The ClosingTime read back below is the third argument here.
            library.Add(new OpeningTimeInfo(Days.Monday, 540, 1020, 1000));
            // The closed period is given by start and end strings, and its end string is read back
            // unchanged.
            library.Add(new ClosedPeriodInfo("20261224", "20261226"));
            written.LibraryList.Add(library);
            written.LoanCategories.Add(new LoanCategory("books"));
            var fineTable = new FineTableInfo("standard", 1);
            fineTable.Add(new FineInfo(7, 50));
            written.AddFineTable(fineTable);
            written.AddUser("desk");
            written.Save();

            var read = new AdCircInfo(path, new Storage());

            Assert.Equal("sl", read.Statistics.TagList[0].Tag);
            Assert.Equal("co", read.Statistics.TagList[6].Tag);
            var main = read.LibraryList.Single();
            Assert.Equal(1020, main.OpeningTimeList.Single(t => t.Day == Days.Monday).ClosingTime);
            Assert.Equal("20261226", main.ClosedPeriodList.Single().EndDate);
            Assert.Equal("books", read.LoanCategories.Single().Name);
            Assert.Equal(50, read.DefaultFineTableList.Single(t => t.Name == "standard").FinesList.Single().Amount);
            Assert.Equal("desk", read.UserList.Single().Name);

            // Saving the same object again with a changed flag overwrites the file, and a fresh
            // read sees the new value.
            written.PaymentsPerLocation = true;
            written.Save();
            Assert.True(new AdCircInfo(path, new Storage()).PaymentsPerLocation);
        }

        [Fact]
        public void ExportAndImportJobsAreReadBackAsTheyWereWritten()
        {
            string folder = DatabaseInfoTests.NewFolder();
            var export = new ExportJobInfo(new Storage()) { PhysicalPath = Path.Combine(folder, "out.exp"), SourceDirectory = "data", SourceDatabase = "books", SourceDataset = "novels", DestinationFile = "books.dat", Milestone = 50 };
            export.Save();
            // The record owner contains a non-ASCII letter, which must survive the save and read.
            var import = new ImportJobInfo(new Storage()) { PhysicalPath = Path.Combine(folder, "in.imp"), InputFile = "books.dat", DestinationDatabase = "books", UpdateTag = "%0", RecordOwner = "anné" };
            import.MappingList.Add(new ImportPairInfo("ti", "tt"));
            import.Save();

            var readExport = new ExportJobInfo(export.PhysicalPath, new Storage());
            var readImport = new ImportJobInfo(import.PhysicalPath, new Storage());

            Assert.Equal(new[] { "data", "books", "novels", "books.dat" }, new[] { readExport.SourceDirectory, readExport.SourceDatabase, readExport.SourceDataset, readExport.DestinationFile });
            Assert.Equal(50, readExport.Milestone);
            Assert.Equal(new[] { "books.dat", "books", "%0", "anné" }, new[] { readImport.InputFile, readImport.DestinationDatabase, readImport.UpdateTag, readImport.RecordOwner });
            // ProcessInternalLinks was never set, yet it reads back as true.
            Assert.True(readImport.ProcessInternalLinks);
            Assert.Equal("tt", readImport.MappingList.Cast<ImportPairInfo>().Single(p => p.Source == "ti").Destination);
        }

        [Fact]
        public void PointerFilesAreListedAndReadBackAsTheyWereWritten()
        {
            string folder = DatabaseInfoTests.NewFolder();
            var database = DatabaseInfoTests.NewDatabase(folder, "library");
            // A folder named after the database is made before any pointer file is written.
            Directory.CreateDirectory(Path.Combine(folder, "library"));
            var written = new PointerFile(database, "ann", new Storage()) { Title = "novels" };
            written.LoadHits(new List<int> { 3, 7 });
            written.AccessList.Add(new AccessInfo("staff", AccessType.Read));
            written.EmailList.Add("ann@example.org");
            written.Writer();
            new PointerFile(database, "bob", new Storage()).Writer();

            // The listed names are sorted before use, so the first one is pf000001.ptr, the file
            // written first.
            var files = PointerFile.PointerFileList(database, new Storage()).Select(f => f.Name).OrderBy(n => n);
            // The number is taken from the file name, and the file is read as the given user.
            var read = new PointerFile(database, PointerFile.PointerFileNumber(files.First()), "ann", new Storage());

            Assert.Equal(new[] { "pf000001.ptr", "pf000002.ptr" }, files);
            Assert.Equal("novels", read.Title);
            Assert.Equal(new[] { 3, 7 }, read.HitList.Select(h => h.Priref));
            Assert.Equal(AccessType.Read, read.AccessList.Single(a => a.Role == "staff").Rights);
            Assert.Equal("ann@example.org", read.EmailList.Single());

            // The extra hit carries metadata XML, whose score attribute is read back.
            read.HitList.Add(new PointerFileHit(9, "<hit score=\"2\"/>"));
            read.Writer();
            // without an adapter the file system is used
            var again = new PointerFile(database, read.Number, "ann");
            Assert.Equal(new[] { 3, 7, 9 }, again.HitList.Select(h => h.Priref));
            Assert.Equal("2", (string)again.HitList[2].MetaData.Attribute("score"));

            // Setting Xml on an empty pointer file fills its title, e-mail list, number and hits.
            var copy = new PointerFile("ann") { Xml = read.Xml };
            Assert.Equal(new[] { "novels", "ann@example.org" }, new[] { copy.Title, copy.EmailList.Single() });
            Assert.Equal(read.Number, copy.Number);
            Assert.Equal(new[] { 3, 7, 9 }, copy.HitList.Select(h => h.Priref));
        }

        /// <summary>
        /// No code of the project writes a lock file (the database engine does): the test writes its layout,
        /// a lock count and 24-byte locks of record number, 16-byte process id and seconds since 1970.
        /// </summary>
        [Fact]
        public void RecordLocksAreListedAndOneIsDeleted()
        {
            string folder = DatabaseInfoTests.NewFolder();
            var database = DatabaseInfoTests.NewDatabase(folder, "library");
            // The file holds a count of 2 and then two locks. Each lock is an int priref, 16 chars
            // and an int. BinaryWriter's default UTF-8 writes each of these ASCII chars as one
            // byte, so one lock is 4 + 16 + 4 = 24 bytes.
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "library.lck"))))
            {
                writer.Write(2);
                foreach (int priref in new[] { 5, 9 })
                {
                    writer.Write(priref);
                    writer.Write(("p" + priref).PadRight(16, '\0').ToCharArray());
                    writer.Write(1700000000);
                }
            }

            var locks = RecordLock.ListLocks(database, new Storage()).Cast<RecordLock>().ToList();
            // The list read before the delete still holds both locks. The second listing holds
            // only the lock for 9.
            locks[0].Delete(database, new Storage());

            // The process ids come back without their padding zeros.
            Assert.Equal(new[] { "p5", "p9" }, locks.Select(l => l.ProcessId));
            Assert.Equal(9, ((RecordLock)RecordLock.ListLocks(database, new Storage()).Single()).Priref);
        }

        [Fact]
        public void KeysAddedToANewIndexAreFoundAgain()
        {
            string folder = DatabaseInfoTests.NewFolder();
            var database = DatabaseInfoTests.NewDatabase(folder, "library");
            var indexInfo = (IndexInfo)database.NewIndex(database, IndexType.Integer);
            indexInfo.IndexTags[0].Text = "%0";
            // The index keys are long integers, and the tag is %0.
            indexInfo.PhysicalKeyType = PhysicalIndexType.LongIntegerIndex;
            // the default block size, and one whose nodes hold an odd number of keys
            foreach (short blockSize in new short[] { indexInfo.BlockSize, 520 })
            {
                indexInfo.BlockSize = blockSize;
                indexInfo.PhysicalPath = Path.Combine(folder, "library" + blockSize + ".000");
                // Each block size gets a file of its own, created empty before any keys are
                // inserted.
                Index.Create(indexInfo);

                var tree = new Index(indexInfo).GetTree(0);
                // Keys 1 to 300 are inserted with location key times 10, so key 7 is stored at 70.
                foreach (int priref in Enumerable.Range(1, 300))
                    tree.Insert(priref, priref * 10);
                // A new Index reopens the file, so Find reads what Insert stored rather than
                // anything held in memory.
                var reopened = new Index(indexInfo).GetTree(0);

                Assert.Equal(Enumerable.Range(1, 300).Select(p => p * 10), Enumerable.Range(1, 300).Select(p => reopened.Find(p).Location));
            }
        }

        [Fact]
        public void DatabaseDefinitionAndScreenAreReadBackFromJson()
        {
            var written = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library");
            var stream = new MemoryStream();
            // The definition is written to a memory stream, and the stream is rewound before it is
            // read back.
            PelnemexObjectSerializer.ToJson(stream, written);
            stream.Position = 0;

            var read = PelnemexObjectSerializer.FromJson<DatabaseInfo>(stream, new Storage());

            Assert.Equal("library", read.BaseName);
            // The Dutch description, the repeated and linked author field, the integer index on nu
            // and the dataset's upper limit are all set by NewDatabase.
            Assert.Equal("Titel", read.FindFieldByTagOrName("title").GetDescription(LanguageType.Dutch));
            var author = (FieldInfo)read.FindFieldByTagOrName("au");
            Assert.True(author.Repeated);
            Assert.Equal("people", author.LinkedDatabase);
            Assert.Equal(IndexType.Integer, read.FindIndex("nu").LogicalKeyType);
            Assert.Equal(100000, read.FindDataset("books").UpperLimit);

            var screen = new ScreenInfo(new Storage());
            // The font's name, size and style must all survive the JSON round trip.
            screen.CreateField().Font = new PelnemexFont("Arial", 10f, FontStyle.Bold);
            stream = new MemoryStream();
            PelnemexObjectSerializer.ToJson(stream, screen);
            stream.Position = 0;
            var font = ((ScreenFieldInfo)PelnemexObjectSerializer.FromJson<ScreenInfo>(stream, new Storage()).FieldList[0]).Font;
            Assert.Equal(new object[] { "Arial", 10f, FontStyle.Bold }, new object[] { font.Name, font.Size, font.Style });
        }

        [Fact]
        public void TextFileIsReadBackAsItWasWritten()
        {
            string path = Path.Combine(DatabaseInfoTests.NewFolder(), "texts.txt");
            // The file has a line starting with * and two lines led by a digit, which read as two
            // texts.
            File.WriteAllText(path, "* greeting\r\n1Hello\r\n2World\r\n");
            var written = new TextFile(path, new Storage());
            // Only the first text is changed, and the second must be written back as it was.
            written.Texts[0].Texts[0].Text = "Hi";
            written.Save();

            var read = new TextFile(path, new Storage());

            Assert.Equal(new[] { "Hi", "World" }, read.Texts.Select(t => t.Texts[0].Text));
            // The * line is kept as a comment of the first text.
            Assert.Equal("* greeting", read.Texts[0].Comments[0].Single());
        }
    }
}
