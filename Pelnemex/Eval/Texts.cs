using System;
using System.Collections.Generic;
using System.IO;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup;

namespace Pelnemex.Eval
{
    /// <summary>
    /// The text files an ADAPL program opens (openfile), reads texts from (text$) and closes (closefile), by file number.
    /// </summary>
    public static class Texts
    {
        /// <summary>
        /// A static list, so file numbers are shared by all programs in the process; every access
        /// takes the lock. Slot i holds file number i + 1, and null marks a closed number that the
        /// next Open reuses.
        /// </summary>
        private static readonly List<TextFile> files = new List<TextFile>();

        /// <summary>
        /// Opens a text file; a relative path is taken from the database's folder.
        /// </summary>
        /// <param name="options">The options of openfile; a text file is only read, so they change nothing here.</param>
        /// <returns>The file number (from 1), or -1 when the file can't be read.</returns>
        public static int Open(IPelnemexDatabaseInfo databaseInfo, string path, int options, IIOAdapter storageAdapter)
        {
            // A relative path is taken from the folder of the database's physical path. A rooted
            // path, or a database without a physical path, leaves the path as given.
            if (!Path.IsPathRooted(path) && databaseInfo != null && !string.IsNullOrEmpty(databaseInfo.PhysicalPath))
            {
                path = Path.Combine(Path.GetDirectoryName(databaseInfo.PhysicalPath), path);
            }
            TextFile textFile;
            // Any failure to open the file maps to -1, the value openfile reports.
            try
            {
                textFile = new TextFile(path, storageAdapter);
            }
            catch (Exception)
            {
                return -1;
            }
            lock (files)
            {
                // The lowest closed slot is reused: with files 1 and 2 open and 1 closed, the next
                // Open returns 1.
                var free = files.IndexOf(null);
                if (free < 0)
                {
                    files.Add(textFile);
                    return files.Count;
                }
                files[free] = textFile;
                return free + 1;
            }
        }

        /// <summary>
        /// Closes a text file.
        /// </summary>
        /// <returns>0, or -1 when the file number isn't open.</returns>
        public static int Close(int fd)
        {
            lock (files)
            {
                // A number out of range or already closed gives -1, so closing twice returns -1
                // the second time.
                if (fd < 1 || fd > files.Count || files[fd - 1] == null)
                {
                    return -1;
                }
                // The slot is set to null rather than removed, so the numbers of the other open
                // files stay valid.
                files[fd - 1] = null;
                return 0;
            }
        }

        /// <summary>
        /// A text of an open text file in a language.
        /// </summary>
        /// <param name="filenum">The file number Open returned.</param>
        /// <param name="textNumber">The number of the text in the file (from 1).</param>
        /// <param name="language">The interface language.</param>
        /// <returns>The text, empty when the file or text doesn't exist.</returns>
        public static string GetText(int filenum, int textNumber, int language)
        {
            TextFile textFile;
            lock (files)
            {
                // Only the lookup holds the lock; a Close that runs meanwhile does not affect a
                // read already under way.
                textFile = filenum >= 1 && filenum <= files.Count ? files[filenum - 1] : null;
            }
            if (textFile == null || textNumber < 1 || textNumber > textFile.Texts.Count)
            {
                return string.Empty;
            }
            var texts = textFile.Texts[textNumber - 1].Texts;
            // There is no fallback to another language. A text missing in the requested one gives
            // an empty string.
            return texts.HasLanguage((LanguageType)language) ? texts.GetText((LanguageType)language) : string.Empty;
        }
    }
}
