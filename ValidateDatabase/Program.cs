/*
 * Command-line entry point. It takes a data folder, an optional comma-separated database list
 * (default "*"), an optional "fix" word and an optional log file, and runs one validation pass
 * over them. Each validator delegate is wired to LogMessage, which writes to the console and, when
 * a log file was given, to that file. Milestone messages go to the console only.
 */
using System;
using System.IO;
using System.Linq;

namespace ValidateDatabase
{
    class Program
    {
        /// <summary>
        /// Null when no log file was given; LogMessage and the cleanup in Main check for this.
        /// </summary>
        private static TextWriter log;

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Invalid number of arguments; expected data folder");
            }
            else
            {
                var dataFolder = args[0];

                var databaseList = args.Length > 1 ? args[1] : "*";

                // Only a third argument equal to "fix" in any letter case turns Fix on. To name a
                // log file without fixing, pass any other word in that position.
                var fix = args.Length > 2 ? args[2].ToLower() == "fix" : false;

                var logFile = args.Length > 3 ? args[3] : string.Empty;
                if (!string.IsNullOrWhiteSpace(logFile))
                {
                    // StreamWriter with only a path overwrites an existing file.
                    log = new StreamWriter(logFile);
                }

                using (var dv = new DatabaseValidator())
                {
                    dv.DataPath = dataFolder;
                    dv.DatabaseList = databaseList;
                    dv.Fix = fix;
                    dv.Milestone = 500;
                    dv.Started += (t) => LogMessage($"Started: {t}");
                    dv.Completed += (t) => LogMessage($"Completed: {t}");
                    // Prints the tag list once, then each tag with the number of field nodes that
                    // used it.
                    dv.UnknownTagsFound += (tl) =>
                    {
                        if (tl.Count > 0)
                        {
                            LogMessage("Unknown tags:");
                            LogMessage(string.Join(",", tl.Keys.ToList()));
                            LogMessage("Tag count in record (invalid tags)");
                            foreach (var tag in tl.Keys)
                            {
                                LogMessage($"{tag}: {tl[tag]}");
                            }
                        }
                    };
                    dv.KnownTagsFound += (tl) =>
                    {
                        if (tl.Count > 0)
                        {
                            LogMessage("Tag count in record (valid tags)");
                            foreach (var tag in tl.Keys)
                            {
                                LogMessage($"{tag}: {tl[tag]}");
                            }
                        }
                    };

                    // This delegate also receives unknown source tags of linked tables, though the
                    // heading says destination; only the tag names are printed.
                    dv.UnknownMergeTagsFound += (tl) =>
                    {
                        if (tl.Count > 0)
                        {
                            LogMessage("Unknown merge destination tags:");
                            LogMessage(string.Join(",", tl.Keys.ToList()));
                        }
                    };
                    dv.StringException += (e) => LogMessage(e);
                    dv.InvalidOccurrenceFound += (s) => LogMessage(s);
                    // Milestones go to the console only, so the log file holds no progress lines.
                    dv.MileStoneReached += (s) => Console.WriteLine(s);

                    // Run reports its own errors through StringException; this catch logs anything
                    // that still escapes, such as an exception thrown by a handler.
                    try
                    {
                        dv.Run();
                    }
                    catch (Exception e)
                    {
                        LogMessage(e.Message);
                    }
                }
            }

            // Runs after the validator is disposed, so every message has been written first.
            if (log != null)
            {
                log.Close();
                log.Dispose();
            }
        }

        /// <summary>
        /// Flushes after each line so the log keeps everything written so far if the program stops
        /// early.
        /// </summary>
        private static void LogMessage(string message)
        {
            Console.WriteLine(message);
            if (log != null)
            {
                log.WriteLine(message);
                log.Flush();
            }
        }
    }
}
