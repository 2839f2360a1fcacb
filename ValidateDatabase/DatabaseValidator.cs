/*
 * Reads the database definition (.inf) files in a data folder, walks every record of each database
 * as XML, and counts which field tags the definition knows and which it doesn't. Run chooses the
 * files and hands each one to RunDatabase. RunDatabase first checks the merge tags of linked
 * fields, then feeds each record to CheckRecord, which fills the shared unknownTags and knownTags
 * dictionaries. These are cleared for each database. When Fix is set, unknown tags are added to
 * the definition as provisional fields and the definition is saved. All results and errors go out
 * only through the public delegates, and each delegate is invoked only when something is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Database;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;

namespace ValidateDatabase
{
    class DatabaseValidator : IDisposable
    {
        private const string RecordElementName = "record";
        private const string FieldElementName = "field";
        private const string TagAttributeName = "tag";
        private const string OccAttributeName = "occ";
        private const string PrirefAttributeName = "priref";
        /// <summary>
        /// Created once, from the info of the first database processed, and reused for all later
        /// databases.
        /// </summary>
        private DatabaseEngine databaseEngine;
        /// <summary>
        /// Number of records read so far in the current database; reset in RunDatabase and used for
        /// milestones and error messages.
        /// </summary>
        private int records = 0;
        /// <summary>
        /// Maps a tag to the number of field nodes with that tag over all records of the current
        /// database; the same instance is passed to listeners and to CreateProvisionalFields.
        /// </summary>
        private readonly Dictionary<string, int> unknownTags = new Dictionary<string, int>();
        private readonly Dictionary<string, int> knownTags = new Dictionary<string, int>();

        public delegate void StringDelegate(string text);
        public delegate void TagListDelegate(Dictionary<string, int> tagList);

        public StringDelegate StringException; // some string exception
        public StringDelegate Started; // db started
        public StringDelegate Completed; // db completed
        public StringDelegate InvalidOccurrenceFound; // found an invalid occurrence
        public StringDelegate MileStoneReached; // reached a certain number of records
        public TagListDelegate UnknownTagsFound; // unknown tags found in a record
        public TagListDelegate KnownTagsFound; // known tags found in the record
        public TagListDelegate UnknownMergeTagsFound; // found an unknown merge tag
        public TagListDelegate UnknownTagsAdded; // Unknown tags were added to the db

        public string DataPath { get; set; }
        public string DatabaseList { get; set; }
        public bool Fix { get; set; }
        /// <summary>
        /// Used as the divisor in the milestone check, so it must be positive.
        /// </summary>
        public int Milestone { get; set; }

        public void Run()
        {
            try
            {
                var di = new DirectoryInfo(DataPath);
                List<FileInfo> files;
                // A null, empty or "*" list selects every .inf file; otherwise the list is split
                // on commas without trimming, and ".inf" is appended where missing, so "a,b.inf"
                // gives the patterns "a.inf" and "b.inf". Each name is a GetFiles pattern, so
                // wildcards work and a name matching nothing adds no file.
                if (String.IsNullOrEmpty(DatabaseList) || DatabaseList == "*")
                {
                    files = new List<FileInfo>(di.GetFiles("*.inf"));
                }
                else
                {
                    files = new List<FileInfo>();
                    var dbs = DatabaseList.Split(new char[] { ',' });
                    foreach (var db in dbs)
                    {
                        files.AddRange(di.GetFiles(db.EndsWith(".inf") ? db : db + ".inf"));
                    }
                }

                foreach (var file in files)
                {
                    // Each database has its own try, so a failure in one is reported and the next
                    // is still processed; the outer catch covers errors such as a missing data
                    // path.
                    try
                    {
                        RunDatabase(file);
                    }
                    catch (Exception e)
                    {
                        OnException(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                OnException($"Exception on data path '{DataPath}': {e.Message}");
            }
        }

        private void RunDatabase(FileInfo fileInfo)
        {
            var databaseInfo = DatabaseInfo.CreateDatabaseInfo(fileInfo.FullName, new Pelnemex.Database.IO.Storage());
            records = 0;

            OnStarted(databaseInfo.BaseName);

            if (databaseEngine == null)
            {
                databaseEngine = (DatabaseEngine)DatabaseEngine.CreateDatabaseEngine(databaseInfo, Environment.UserName, null);
            }

            // Table must exist
            if (databaseEngine.TableExists(databaseInfo.BaseName))
            {
                // Open en start processing
                var databaseReader = PelnemexXDocumentReader.Create(databaseInfo);
                databaseReader.Open(databaseInfo.ServerName, databaseInfo.DsnName, databaseInfo.UserId, databaseInfo.Password);

                // time marks the start of this database for the elapsed time; start is moved at
                // each milestone so speed covers only the last interval.
                var time = DateTime.Now;

                var start = time;

                unknownTags.Clear();
                knownTags.Clear();

                // First check if all merge tags are known
                CheckDatabase(databaseInfo);

                // Declared outside the try so the catch can tell whether reading (record still
                // null) or checking failed.
                XDocument record = null;

                databaseReader.SelectAllRecords();

                while (true)
                {
                    try
                    {
                        // Reset before each read so a failure inside GetRecord leaves record null
                        // for the catch.
                        record = null;
                        record = databaseReader.GetRecord();
                        if (record == null)
                        {
                            // Ready
                            break;
                        }

                        records++;

                        CheckRecord(databaseInfo, record);

                        // With Milestone 500 and 30 seconds since the previous milestone, speed is
                        // 500 / 30 * 60 = 1000 records per minute.
                        if (records % Milestone == 0)
                        {
                            var ct = DateTime.Now;
                            var diff = ct - start;
                            var speed = Milestone / diff.TotalSeconds * 60;
                            OnMilestone(records, ct - time, speed);
                            start = ct;
                        }
                    }
                    catch (Exception e)
                    {
                        OnException($"Exception in database '{databaseInfo.BaseName}' after record {records}: {e.Message}");
                        // A read failure ends this database unless it is an XmlException or
                        // ArgumentNullException, in which case the next record is tried; a failure
                        // while checking an already-read record never stops the loop.
                        if (record == null && !(e is System.Xml.XmlException || e is ArgumentNullException))
                        {
                            // Reading failed, stop processing this database
                            break;
                        }
                    }
                }

                // With Fix the fields are added before the report, so listeners see the same tags
                // that were just created.
                if (unknownTags.Count > 0)
                {
                    if (Fix)
                    {
                        CreateProvisionalFields(databaseInfo, unknownTags);
                    }
                    OnUnknownTagsFound(unknownTags);
                }

                // Known tags are reported even when the dictionary is empty; the listener decides
                // whether to print.
                OnKnownTagsFound(knownTags);
            }

            // Also raised when the table does not exist, but not when an exception escapes earlier
            // in this method.
            OnCompleted(databaseInfo.BaseName);
        }

        /// <summary>
        /// For each linked field, every merge tag's destination must be a field of this database
        /// and its source a field of the linked database. Unknown sources are collected per linked
        /// field, reported per linked field, and with Fix added to the linked definition. Unknown
        /// destinations are collected over all linked fields and handled once at the end. Counts
        /// are the number of merge-tag entries naming the tag.
        /// </summary>
        private void CheckDatabase(IPelnemexDatabaseInfo databaseInfo)
        {
            var unknownMergeTags = new Dictionary<string, int>();
            var linkedFields = databaseInfo.FieldInfoCollection.Values.ToList().FindAll(x => x.IsLinked);
            foreach (var linkedField in linkedFields)
            {
                var linkedTable = linkedField.LinkedDatabaseInfo;
                var linkedTags = new Dictionary<string, int>();
                foreach (var mergeTag in linkedField.MergeTagList)
                {
                    var destinationTagOrName = mergeTag.Destination;
                    if (databaseInfo.FindFieldByTagOrName(destinationTagOrName) == null)
                    {
                        int destinationCount;
                        if (!unknownMergeTags.TryGetValue(destinationTagOrName, out destinationCount))
                        {
                            unknownMergeTags[destinationTagOrName] = 1;
                        }
                        else
                        {
                            unknownMergeTags[destinationTagOrName]++;
                        }
                    }

                    var sourceTagOrName = mergeTag.Source;
                    if (linkedTable.FindFieldByTagOrName(sourceTagOrName) == null)
                    {
                        int sourceCount;
                        if (!linkedTags.TryGetValue(sourceTagOrName, out sourceCount))
                        {
                            linkedTags[sourceTagOrName] = 1;
                        }
                        else
                        {
                            linkedTags[sourceTagOrName]++;
                        }
                    }
                }

                if (linkedTags.Count > 0)
                {
                    // Unknown source tags belong to the linked table
                    if (Fix)
                    {
                        CreateProvisionalFields(linkedTable, linkedTags);
                    }
                    OnUnknownMergeTagsFound(linkedTags);
                }
            }
            if (unknownMergeTags.Count > 0)
            {
                if (Fix)
                {
                    CreateProvisionalFields(databaseInfo, unknownMergeTags);
                }
                OnUnknownMergeTagsFound(unknownMergeTags);
            }
        }

        /// <summary>
        /// Adds one field per key of the dictionary (the counts are not used), then saves the
        /// definition once and raises UnknownTagsAdded with the same dictionary.
        /// </summary>
        private void CreateProvisionalFields(IPelnemexDatabaseInfo databaseInfo, Dictionary<string, int> unknownTags)
        {
            unknownTags.Keys.ToList().ForEach(x =>
            {
                var name = x;
                
                try
                {
                    // When this throws InvalidNameException, each character found in
                    // InvalidNameCharacters is replaced by the first digit of its index in that
                    // list. A character at index 12 becomes '1', so the name keeps its length.
                    // Other exceptions are not caught here.
                    FieldInfo.ValidateIdentifier(name, databaseInfo.BaseName, null);
                }
                catch (InvalidNameException)
                {
                    // Convert name to a valid name
                    var chars = FieldInfo.InvalidNameCharacters.ToList();
                    var index = 0;
                    var fixedName = name.ToArray();
                    foreach (var c in name)
                    {
                        var inameIndex = chars.IndexOf(c);
                        if (inameIndex >= 0)
                        {
                            fixedName[index] = inameIndex.ToString().First();
                        }
                        else
                        {
                            fixedName[index] = c;
                        }

                        index++;
                    }

                    name = new string(fixedName);
                }
                // Tag keeps the raw tag, so records using it match this field on the next run.
                // Repeated is true, so occurrences above 1 are never flagged for it.
                databaseInfo.FieldInfoCollection.Add(new FieldInfo
                {
                    Tag = x,
                    Name = $"provisional_field_for_{name}",
                    Length = 0,
                    Type = FieldTypeEnum.DateGeneral,
                    Repeated = true,
                    Exchangeable = true
                });
            });

            databaseInfo.Save();
            OnUnknownTagsAdded(unknownTags);
        }

        /// <summary>
        /// Expects a "record" root with a priref attribute and "field" children with tag and occ
        /// attributes. A missing attribute throws, and RunDatabase reports it and continues with
        /// the next record. An unparsable priref leaves 0 in messages.
        /// </summary>
        private void CheckRecord(IPelnemexDatabaseInfo databaseInfo, XDocument record)
        {
            var recordNode = record.Element(RecordElementName);
            var priref = recordNode.Attribute(PrirefAttributeName).Value;
            var pri = 0;
            int.TryParse(priref, out pri);

            var fieldNodes = recordNode.Elements(FieldElementName);
            foreach (var fieldNode in fieldNodes)
            {
                var tag = fieldNode.Attribute(TagAttributeName).Value;
                var fieldInfo = databaseInfo.FindFieldByTagOrName(tag);
                var occ = fieldNode.Attribute(OccAttributeName).Value;
                var o = 0;
                // A non-numeric occurrence counts as 1 and so is never flagged.
                if (!int.TryParse(occ, out o))
                {
                    o = 1;
                }

                int count;
                if (fieldInfo == null)
                {
                    if (!unknownTags.TryGetValue(tag, out count))
                    {
                        unknownTags[tag] = 1;
                    }
                    else
                    {
                        unknownTags[tag]++;
                    }
                }
                else
                {
                    // Check if this is created with a valid occurrence
                    if (!fieldInfo.Repeated)
                    {
                        // Each field node of a non-repeated field with occurrence above 1 raises
                        // its own message; the tag is still counted as known.
                        if (o > 1)
                        {
                            OnInvalidOccurrenceFound(pri, tag, o, fieldNode.Value);
                        }
                    }

                    if (!knownTags.TryGetValue(tag, out count))
                    {
                        knownTags[tag] = 1;
                    }
                    else
                    {
                        knownTags[tag]++;
                    }
                }
            }
        }

        #region Disposable interface

        /// <summary>
        /// Does nothing; the empty body only satisfies IDisposable.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Event triggers

        /// <summary>
        /// Each trigger skips the call when no handler is attached.
        /// </summary>
        private void OnException(string exception)
        {
            if (StringException != null)
            {
                StringException(exception);
            }
        }

        private void OnStarted(string database)
        {
            if (Started != null)
            {
                Started(database);
            }
        }

        private void OnCompleted(string database)
        {
            if (Completed != null)
            {
                Completed(database);
            }
        }

        private void OnInvalidOccurrenceFound(int priref, string tag, int occurrence, string data)
        {
            if (InvalidOccurrenceFound != null)
            {
                InvalidOccurrenceFound($"Invalid occurrence {occurrence} in record {priref}, tag {tag}: '{data}'");
            }
        }
        private void OnMilestone(int records, TimeSpan timeSpan, double speed)
        {
            if (MileStoneReached != null)
            {
                // Only hours, minutes and seconds are shown, so 1 h 2 min 3 s prints as 01:02:03
                // and whole days are dropped; the speed is rounded to whole records.
                MileStoneReached($"{records} records processed in {timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}, speed: {speed:F0} recs/minute");
            }
        }

        private void OnUnknownTagsFound(Dictionary<string, int> tagList)
        {
            if (UnknownTagsFound != null)
            {
                UnknownTagsFound(tagList);
            }
        }

        private void OnKnownTagsFound(Dictionary<string, int> tagList)
        {
            if (KnownTagsFound != null)
            {
                KnownTagsFound(tagList);
            }
        }

        private void OnUnknownMergeTagsFound(Dictionary<string, int> tagList)
        {
            if (UnknownMergeTagsFound != null)
            {
                UnknownMergeTagsFound(tagList);
            }
        }

        private void OnUnknownTagsAdded(Dictionary<string, int> tagList)
        {
            if (UnknownTagsAdded != null)
            {
                UnknownTagsAdded(tagList);
            }
        }
        #endregion
    }
}
