using System;
using System.Collections.Generic;
using System.IO;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;

namespace Pelnemex.Database
{
    /// <summary>
    /// IndexCheck checks index and keytables
    /// </summary>
    public class IndexCheck
    {
        //  event on start
        public event EventHandler IndexCheckStarted;

        //  event on end
        public event EventHandler IndexCheckCompleted;

        //  event on every error that occurs
        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        //  event on every new dbase
        public event EventHandler<IndexCheckEventArgs> DatabaseStarted;

        //  event on every dbase completion
        public event EventHandler<IndexCheckEventArgs> DatabaseCompleted;

        //  event on index error
        public event EventHandler<IIndexErrorEventArgs> IndexError;

        //  event on parametrised count
        public event EventHandler<IndexCheckEventArgs> MileStoneReached;

        //  event on orphaned indexes removed
        public event EventHandler<IOrphansRemovedEventArgs> OrphansRemoved;

        //  event on removed language information which can happen if a dbase is converted from a language dependent index structure to an independent one
        public event EventHandler<ILanguageRemovedEventArgs> LanguageRemoved;

        //  event on exception
        public event EventHandler<UnhandledExceptionEventArgs> ExceptionHandler;

        //  how many recods should be processed without notification
        public int MileStone { get; set; }

        //  fix or only report
        public bool Fix { get; private set; }

        //  list of fields to be checked
        private readonly List<string> tagList;

        //  list of fields to be checked
        private readonly List<IIndexInfo> indexList;

        //  work only on hose databases
        private readonly List<string> databaseList;

        //  work only on these records, if priref = 0, check all records (default)
        private readonly int priref;

        //  path to datafolder
        private readonly string dataFolder;

        //  remove language information
        private readonly bool removeLanguage;

        //  if true, missing tables are created as necessary
        public bool CreateMissingTables { get; set; }

        // stop after MaxRecords, for testing
        public int MaxRecords { get; set; }

        // private constructor to prevent creation
        private IndexCheck()
        {
            // MileStone must stay above zero, because it is used as a divisor for every record. A
            // MaxRecords value of zero or less means no limit.
            MileStone = 1;
            MaxRecords = -1;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataFolder"></param>
        /// <param name="databaseList"></param>
        /// <param name="tagList"></param>
        /// <param name="priref"></param>
        /// <param name="fix">fix or only report</param>
        /// <param name="removeLanguage"></param>
        public IndexCheck(string dataFolder, List<string> databaseList, List<string> tagList, int priref, bool fix, bool removeLanguage)
            : this()
        {
            this.dataFolder = dataFolder;
            this.databaseList = databaseList;
            this.tagList = tagList;
            this.priref = priref;
            Fix = fix;
            this.removeLanguage = removeLanguage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataFolder"></param>
        /// <param name="databaseList"></param>
        /// <param name="indexList"></param>
        /// <param name="priref"></param>
        /// <param name="fix">fix or only report</param>
        /// <param name="removeLanguage"></param>
        public IndexCheck(string dataFolder, List<string> databaseList, List<IIndexInfo> indexList, int priref, bool fix, bool removeLanguage)
            : this()
        {
            this.dataFolder = dataFolder;
            this.databaseList = databaseList;
            this.indexList = indexList;
            this.priref = priref;
            Fix = fix;
            this.removeLanguage = removeLanguage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataFolder">The path to the data</param>
        /// <param name="database">database to reindex</param>
        /// <param name="tag">tag to reindex</param>
        public IndexCheck(string dataFolder, string database, string tag)
            : this()
        {
            this.dataFolder = dataFolder;
            databaseList = new List<string>();
            databaseList.Add(database);
            tagList = new List<string>();
            tagList.Add(tag);
            // A priref of 0 checks all records. removeLanguage keeps its default false.
            priref = 0;
            Fix = true;
        }

        /// <summary>
        /// Run the checker
        /// </summary>
        public void Run(string userName, IIOAdapter ioAdapter)
        {
            IndexCheckStarted?.Invoke(this, EventArgs.Empty);

            var dataFolderInfo = new DirectoryInfo(dataFolder);

            List<FileInfo> databaseFiles;
            // A null list checks every .inf file in the data folder. Each listed name may be given
            // with or without ".inf" and is used as a search pattern, so a name matching no file
            // adds nothing.
            if (databaseList == null)
            {
                databaseFiles = new List<FileInfo>(dataFolderInfo.GetFiles("*.inf")); // get all dbases
            }
            else
            {
                databaseFiles = new List<FileInfo>();
                foreach (var database in databaseList)
                {
                    databaseFiles.AddRange(dataFolderInfo.GetFiles(database.EndsWith(".inf") ? database : database + ".inf")); // get only dbases in databaseList
                }
            }

            foreach (var databaseFile in databaseFiles)
            {
                // A failure in one database is reported through ExceptionHandler and does not stop
                // the rest. Without a subscriber the failure is dropped.
                try
                {
                    RunDatabase(databaseFile.FullName, userName, ioAdapter);
                }
                catch (Exception e)
                {
                    ExceptionHandler?.Invoke(this, new UnhandledExceptionEventArgs(e, false));
                }
            }

            IndexCheckCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Run on one dbase
        /// </summary>
        /// <param name="infPath"></param>
        /// <param name="userName"></param>
        /// <param name="ioAdapter"></param>
        private void RunDatabase(string infPath, string userName, IIOAdapter ioAdapter)
        {
            IPelnemexDatabaseInfo databaseInfo;

            var missingKeys = 0;
            var extraKeys = 0;
            var noOfErrors = 0;

            var noOfRecords = 0;

            databaseInfo = DatabaseInfo.CreateDatabaseInfo(infPath, ioAdapter, true);

            var db = DatabaseEngine.CreateDatabaseEngine(databaseInfo, userName, ioAdapter);

            db.IndexError += (sender, e) =>
            {
                // The event is forwarded with the engine as sender, not this IndexCheck.
                if (IndexError != null)
                {
                    IndexError(sender, e);
                }
            };

            // This mode only creates tables and returns. No records are checked and no
            // DatabaseStarted or DatabaseCompleted events are raised.
            if (CreateMissingTables)
            {
                db.CreateTables(databaseInfo, tagList);
                return;
            }

            var recordReader = PelnemexRecordReader.Create(databaseInfo);
            recordReader.Open(databaseInfo.ServerName, databaseInfo.DsnName, databaseInfo.UserId, databaseInfo.Password);

            // Subscribers get all counts as zero before any record is read.
            DatabaseStarted?.Invoke(this, new IndexCheckEventArgs(databaseInfo, noOfRecords, missingKeys, extraKeys, noOfErrors, TimeSpan.Zero, 0D));

            recordReader.DatabaseEngine = db;

            db.AdminUser = true;
            db.UseWordlistCache = true;
            db.MileStone = MileStone;
            // missingKeys and extraKeys count KeyAdded and KeyDeleted events that the engine
            // raises while checking.
            db.KeyAdded += (a, b) => missingKeys++;
            db.KeyDeleted += (a, b) => extraKeys++;
            db.OrphansRemoved += (sender, e) =>
            {
                if (OrphansRemoved != null)
                {
                    OrphansRemoved(sender, e);
                }
            };
            db.LanguageRemoved += (sender, e) =>
            {
                if (LanguageRemoved != null)
                {
                    LanguageRemoved(sender, e);
                }
            };
            // Orphan keys are removed only when the whole database is checked, in their own
            // transaction. A failure is rolled back and rethrown, which skips this database.
            if (priref <= 0) // select all records?
            {
                try
                {
                    db.BeginTransaction();
                    db.RemoveOrphanKeys(databaseInfo);
                    db.Commit();
                }
                catch
                {
                    db.RollBack();
                    throw;
                }

                recordReader.SelectAllRecords();
            }
            else
            {
                recordReader.SelectRecord(priref);
            }

            var timeStart = DateTime.Now;
            var timeLastCalculation = timeStart;

            IPelnemexRecord record = null;
            while (true)
            {
                try
                {
                    // A read failure is reported but not counted in noOfRecords or noOfErrors, and
                    // reading continues with the next record.
                    record = recordReader.GetRecord(null, RecordProcessingOptions.DoNotResolveLinks | RecordProcessingOptions.NoInheritance);
                    if (record == null)
                    {
                        break;
                    }
                    noOfRecords++;
                }
                catch (Exception e)
                {           // if an exception is encountered while reading the dataset
                    ErrorOccurred?.Invoke(this, new ErrorEventArgs(e));
                    continue;
                }

                // The count is already incremented, so with MaxRecords 100 the 101st record is
                // read but never checked.
                if (MaxRecords > 0 && noOfRecords > MaxRecords)
                {
                    break;
                }

                // The rate covers only the records since the last milestone. With MileStone 500
                // and 30 seconds elapsed, 500 / 30 * 60 gives 1000 records per minute. The rate is
                // computed only when someone subscribes.
                if (noOfRecords % MileStone == 0 && MileStoneReached != null)
                {
                    var now = DateTime.Now;
                    var delta = now - timeLastCalculation;
                    var recPerMinute = MileStone / delta.TotalSeconds * 60;

                    MileStoneReached(this, new IndexCheckEventArgs(
                        databaseInfo,
                        noOfRecords,
                        missingKeys,
                        extraKeys,
                        noOfErrors,
                        now - timeStart,
                        recPerMinute));
                    timeLastCalculation = now;
                }

                // Each record has its own transaction. A failure rolls back only that record,
                // counts in noOfErrors and moves on to the next record.
                db.BeginTransaction();
                try
                {
                    // An index list, when given, takes precedence over the tag list.
                    if (indexList != null)
                    {
                        db.CheckIndexes(record, null, indexList, Fix, false);
                    }
                    else
                    {
                        db.CheckIndexes(record, null, tagList, Fix, false);
                    }

                    db.Commit();
                }
                catch (Exception e)
                { // exception occurs if converting of record failed (can be caused by broken structure in record)
                    noOfErrors++;
                    ErrorOccurred?.Invoke(this, new ErrorEventArgs(e));
                    db.RollBack();
                }
            }

            // The reader is closed before the engine it uses.
            recordReader.EndRead();
            recordReader.Close();
            db.Close();

            if (DatabaseCompleted != null)
            {
                var timeEnd = DateTime.Now;
                var timeElapsed = timeEnd - timeStart;
                // This is the average over the whole database. For example, 12000 records in 240
                // seconds gives 3000 records per minute.
                var recPerMinute = (noOfRecords) / timeElapsed.TotalSeconds * 60;
                DatabaseCompleted(this, new IndexCheckEventArgs(
                    databaseInfo,
                    noOfRecords,
                    missingKeys,
                    extraKeys,
                    noOfErrors,
                    timeElapsed,
                    recPerMinute));
            }
        }
    }
}
