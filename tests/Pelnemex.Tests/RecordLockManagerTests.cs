/*
 * Drives the RecordLockManager dialog over locks from two stores. The engine adds locks to SQL
 * Server, and a binary lock file is written by hand for a file-based people database. The dialog
 * lists only locks of databases in its working folder and sorts them by a chosen column. It
 * removes the selected locks from whichever store holds them and exports the rest as XML.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Pelnemex.Database.IO;
using Pelnemex.Dialog.RecordLocks;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Xunit;

namespace Pelnemex.Tests
{
    [Collection("SqlServer")]
    public class RecordLockManagerTests
    {
        private readonly SqlServerFixture server;

        public RecordLockManagerTests(SqlServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void LocksOfTheServerAndOfLockFilesAreListedSortedAndRemoved()
        {
            DatabaseInfo books;
            var engine = DatabaseEngineTests.NewEngine(server, out books);
            engine.AddLock("books", 7, "alice");
            engine.AddLock("books", 3, "bob");
            // This lock belongs to a database outside the working folder, so only three locks
            // appear in the list.
            engine.AddLock("maps", 1, "carol"); // a database of the server outside the working folder
            string folder = Path.GetDirectoryName(books.FileName);
            var people = DatabaseInfoTests.NewDatabase(folder, "people");
            people.Save();
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "people.lck"))))
            {
                // The lock file holds a count of 1, then priref 5, a 16-byte zero-padded ASCII
                // process id and a final 0.
                writer.Write(1);
                writer.Write(5);
                writer.Write(Encoding.ASCII.GetBytes("dave".PadRight(16, '\0')));
                writer.Write(0);
            }
            string texts = Path.GetTempFileName();
            // A texts file holding just an empty root element is what the dialog is given as its
            // texts.
            File.WriteAllText(texts, "<pelnemexTexts />");

            using (var manager = new RecordLockManager(texts, null) { WorkingFolder = folder })
            {
                manager.Show(); // a list view sorts its items once it has a window
                // The first SortLocks(1) orders by priref ascending (3, 5, 7). A second call on
                // the same column reverses the order to 7, 5, 3.
                manager.SortLocks(1);
                Assert.Equal(new[] { "books 3 bob", "people 5 dave", "books 7 alice" }, manager.Locks.Select(l => l.DatabaseName + " " + l.Priref + " " + l.ProcessId));
                manager.SortLocks(1);
                Assert.Equal(new[] { 7, 5, 3 }, manager.Locks.Select(l => l.Priref));

                var list = manager.Controls.OfType<ListView>().Single();
                list.Items[0].Selected = true;
                list.Items[1].Selected = true;
                // After the descending sort, items 0 and 1 are prirefs 7 and 5. Removing them
                // deletes one server lock and the lock file's only lock, which leaves books 3.
                manager.RemoveSelectedLocks();
                Assert.Equal("books 3", manager.Locks.Select(l => l.DatabaseName + " " + l.Priref).Single());
                Assert.Single(engine.ListRecordLocks("books"));
                Assert.Empty(RecordLock.ListLocks(people, new Storage()));
                // LocksDocument exports the remaining locks as recordLock elements carrying a
                // priref attribute.
                Assert.Equal(new[] { "3" }, manager.LocksDocument().Descendants("recordLock").Select(l => (string)l.Attribute("priref")));

                // The list dialog (TelleBex) takes its layout from its resources: the browser fills the space below its menu and tool bar.
                var resources = new System.ComponentModel.ComponentResourceManager(typeof(TelleBex.DocumentationDialog));
                Assert.Equal(DockStyle.Fill, resources.GetObject("documentView.Dock"));
            }
        }
    }
}
