using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelnemex.AddOn;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Database.IO;
using Pelnemex.Dialog.Preferences;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;
using Pelnemex.Translations;

namespace Pelnemex.Dialog.RecordLocks
{
    /// <summary>
    /// Lists the record locks of the databases in a working folder, sorts them by a column and removes them.
    /// </summary>
    public class RecordLockManager : Form
    {
        private readonly string helpFileName;
        /// <summary>
        /// Loaded once per form; only ChooseWorkingFolder saves them back.
        /// </summary>
        private readonly RecordLockManagerPreferences preferences = RecordLockManagerPreferences.Load();
        private readonly LockComparer lockComparer = new LockComparer();
        private readonly LockReaderList lockReaders = new LockReaderList();
        private readonly ListView lockListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly ToolStripStatusLabel folderLabel = new ToolStripStatusLabel();

        /// <summary>
        /// Starts the manager on the working folder of its preferences.
        /// </summary>
        /// <param name="translationsFileName">The translations file of the texts</param>
        /// <param name="helpFileName">The help file</param>
        public RecordLockManager(string translationsFileName, string helpFileName)
        {
            // Translator is static, so a second manager replaces the texts used by every open one.
            Translator = new Translator(translationsFileName);
            this.helpFileName = helpFileName;
            Name = "recordLockManager";
            Text = Translator["recordLockManagerString"];
            Size = new System.Drawing.Size(640, 400);
            foreach (string column in new[] { "Database", "Priref", "Process", "LockTime" })
            {
                // The column order matches the order of the texts each item gets in LockRead.
                lockListView.Columns.Add(Translator["recordLockManager" + column + "ColumnString"], 140);
            }
            lockListView.ListViewItemSorter = lockComparer;
            lockListView.ColumnClick += (s, e) => SortLocks(e.Column);
            var toolStrip = new ToolStrip();
            toolStrip.Items.Add(Translator["recordLockManagerFolderString"], null, (s, e) => ChooseWorkingFolder());
            toolStrip.Items.Add(Translator["recordLockManagerRefreshString"], null, (s, e) => ReadLocks());
            toolStrip.Items.Add(Translator["recordLockManagerRemoveString"], null, (s, e) => RemoveSelectedLocks());
            // With no subscriber the whole call is skipped, including building the document.
            toolStrip.Items.Add(Translator["recordLockManagerListString"], null, (s, e) => DoList?.Invoke(this, new GenericEventArgs<XDocument>(LocksDocument())));
            toolStrip.Items.Add(Translator["recordLockManagerHelpString"], null, (s, e) => ShowHelp());
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(folderLabel);
            Controls.Add(lockListView);
            Controls.Add(toolStrip);
            Controls.Add(statusStrip);
            // The form opens already listing the locks of the saved folder.
            ReadLocks();
        }

        /// <summary>
        /// The translations of the manager's texts and of its dialogs' texts.
        /// </summary>
        public static Translator Translator { get; private set; }

        /// <summary>
        /// Raised by the list command with the locks as an xml document.
        /// </summary>
        public event EventHandler<GenericEventArgs<XDocument>> DoList;

        /// <summary>
        /// The folder of the database definitions whose locks are listed; setting it reads their locks.
        /// </summary>
        internal string WorkingFolder
        {
            get { return preferences.WorkingFolder; }
            set
            {
                // Only the preferences in memory change here; the folder is saved by
                // ChooseWorkingFolder.
                preferences.WorkingFolder = value;
                ReadLocks();
            }
        }

        /// <summary>
        /// The locks as they are listed.
        /// </summary>
        internal IEnumerable<RecordLock> Locks
        {
            // Each item's Tag holds its RecordLock, so the locks come in the order they are shown.
            get { return lockListView.Items.Cast<ListViewItem>().Select(item => (RecordLock)item.Tag); }
        }

        /// <summary>
        /// Reads the locks of each database in the working folder again: those of a SQL Server database through
        /// its engine, once for all the databases that share its server and catalog, the others from their lock file.
        /// </summary>
        internal void ReadLocks()
        {
            // Several databases may share one reader, so each engine is closed once; after Clear
            // the engines would no longer be reachable.
            foreach (LockReader reader in lockReaders.Values.Distinct().Where(r => r.DatabaseEngine != null))
            {
                reader.DatabaseEngine.Close();
            }
            lockReaders.Clear();
            lockListView.Items.Clear();
            folderLabel.Text = WorkingFolder;
            // A missing folder leaves the list empty, with the label still showing the folder.
            if (!Directory.Exists(WorkingFolder))
            {
                return;
            }
            var servers = new Dictionary<string, LockReader>();
            foreach (DatabaseInfo databaseInfo in new DatabaseList(WorkingFolder, new Storage()))
            {
                LockReader reader;
                // Key of a shared engine, e.g. server "srv1" and DSN "cat" give "srv1/cat"; SQL
                // Server databases with the same pair share one reader.
                string server = databaseInfo.ServerName + "/" + databaseInfo.DsnName;
                // Every other database gets a reader of its own, which reads its lock file.
                if (databaseInfo.DataSourceType != DataSourceType.SqlServerStorage)
                {
                    reader = new LockReader { DatabaseInfo = databaseInfo };
                }
                else if (!servers.TryGetValue(server, out reader))
                {
                    reader = servers[server] = new LockReader { DatabaseEngine = DatabaseEngine.CreateDatabaseEngine(databaseInfo, Environment.UserName) };
                }
                // A later definition with the same base name replaces the earlier entry.
                lockReaders[databaseInfo.BaseName] = reader;
            }
            // Distinct so a shared reader reads once; the handler is attached before Read because
            // Read raises LockRead.
            foreach (LockReader reader in lockReaders.Values.Distinct())
            {
                reader.LockRead += LockRead;
                reader.Read();
            }
        }

        /// <summary>
        /// Lists a lock of a database of the working folder.
        /// </summary>
        private void LockRead(object sender, GenericEventArgs<RecordLock> e)
        {
            LockReader reader;
            RecordLock recordLock = e.Value;
            // Only locks of databases in the working folder, reported by the reader mapped to that
            // database, are listed; locks from other readers are skipped.
            if (lockReaders.TryGetValue(recordLock.DatabaseName, out reader) && reader == sender)
            {
                // The priref is shown in invariant form, the lock time in the user's culture.
                lockListView.Items.Add(new ListViewItem(new[] { recordLock.DatabaseName, recordLock.Priref.ToString(CultureInfo.InvariantCulture),
                    recordLock.ProcessId, recordLock.LockDateTime.ToString(CultureInfo.CurrentCulture) }) { Tag = recordLock });
            }
        }

        /// <summary>
        /// Sorts the locks by a column, the other way round when they are sorted by it already.
        /// </summary>
        /// <param name="column">The column</param>
        internal void SortLocks(int column)
        {
            // Clicking the sorted column again flips the direction between 1 and -1; a new column
            // always starts at 1.
            lockComparer.SortDirection = column == lockComparer.CurrentSortColumn ? -lockComparer.SortDirection : 1;
            lockComparer.CurrentSortColumn = column;
            lockListView.Sort();
        }

        /// <summary>
        /// Removes the selected locks from their database and reads the locks again.
        /// </summary>
        internal void RemoveSelectedLocks()
        {
            foreach (ListViewItem item in lockListView.SelectedItems)
            {
                var recordLock = (RecordLock)item.Tag;
                // The lock was listed only if its database is in lockReaders, so this lookup finds
                // it.
                LockReader reader = lockReaders[recordLock.DatabaseName];
                if (reader.DatabaseEngine != null)
                {
                    // A shared engine removes the lock by database name and priref; a lock-file
                    // database removes it through the lock itself.
                    reader.DatabaseEngine.DeleteLock(recordLock.DatabaseName, recordLock.Priref);
                }
                else
                {
                    recordLock.Delete(reader.DatabaseInfo, new Storage());
                }
            }
            // Reading again, rather than removing items, shows what is actually left, including
            // locks that were not removed.
            ReadLocks();
        }

        /// <summary>
        /// The listed locks as an xml document.
        /// </summary>
        internal XDocument LocksDocument()
        {
            // XAttribute rejects a null value, hence the empty-string fallbacks for the folder and
            // the process id.
            return new XDocument(new XElement("recordLocks", new XAttribute("folder", WorkingFolder ?? string.Empty),
                Locks.Select(l => new XElement("recordLock", new XAttribute("database", l.DatabaseName), new XAttribute("priref", l.Priref),
                    new XAttribute("processId", l.ProcessId ?? string.Empty), new XAttribute("lockTime", l.LockDateTime)))));
        }

        /// <summary>
        /// The folder changes, and is saved, only when the user confirms the dialog.
        /// </summary>
        private void ChooseWorkingFolder()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = WorkingFolder ?? string.Empty })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Setting the property reads the locks of the new folder before the
                    // preferences are saved.
                    WorkingFolder = dialog.SelectedPath;
                    preferences.Save();
                }
            }
        }

        private void ShowHelp()
        {
            using (var form = new Form { Text = Translator["recordLockManagerHelpString"], Size = new System.Drawing.Size(500, 400) })
            {
                // The help file is read each time the help is shown.
                form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = File.ReadAllText(helpFileName) });
                form.ShowDialog(this);
            }
        }
    }
}
