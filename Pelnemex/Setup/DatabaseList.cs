/*
 * Builds a list of database descriptions, one for each "*.inf" file the IO adapter finds in a data
 * directory. The list is filled only in the constructor. Callers can enumerate it, read Count, or
 * fetch an entry by position or by base name; both indexers return null instead of throwing when
 * nothing matches.
 */
using System.Collections;
using System.Collections.Generic;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;

namespace Pelnemex.Setup
{
    public class DatabaseList : IEnumerable, IEnumerator
    {
        readonly List<IPelnemexDatabaseInfo> databaseList = new List<IPelnemexDatabaseInfo>();

        public DatabaseList(string dataDirectory, IIOAdapter ioAdapter)
        {
            IDirectoryInfoAdapter dirInfo = ioAdapter.CreateDirectoryInfo(dataDirectory);
            foreach (IFileInfoAdapter fileInfo in dirInfo.GetFiles("*.inf"))
            {
                // The file's directory name and file name are joined with a "+". That string goes
                // to DatabaseInfo.CreateDatabaseInfo with validation turned on, and entries keep
                // the order that GetFiles returns.
                string pathName = fileInfo.DirectoryName + "+" + fileInfo.Name;
                databaseList.Add(DatabaseInfo.CreateDatabaseInfo(pathName, ioAdapter, true));
            }
        }

        #region IEnumerable Members
        public int Count
        {
            get { return databaseList.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return databaseList.GetEnumerator();
        }
        #endregion

        #region IEnumerator Members
        /// <summary>
        /// pos is this class's own cursor, separate from the list enumerator that GetEnumerator
        /// returns. MoveNext puts it back to -1 once it steps past the last entry.
        /// </summary>
        int pos = -1;
        public bool MoveNext()
        {
            if (pos < databaseList.Count - 1)
            {
                pos++;
                return true;
            }
            pos = -1;
            return false;
        }

        public void Reset()
        {
            pos = 0;
        }

        public object Current
        {
            get { return databaseList[pos]; }
        }
        #endregion

        public IPelnemexDatabaseInfo this[int pos]
        {
            get
            {
                if (pos < 0 || pos >= databaseList.Count)
                    return null;
                return databaseList[pos];
            }
        }

        public IPelnemexDatabaseInfo this[string name]
        {
            get
            {
                foreach (IPelnemexDatabaseInfo db in databaseList)
                {
                    if (db.BaseName == name)
                        return db;
                }
                return null;
            }
        }
    }
}
