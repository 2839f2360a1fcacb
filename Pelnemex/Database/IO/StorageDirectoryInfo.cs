/*
 * Adapts a System.IO DirectoryInfo to IDirectoryInfoAdapter by forwarding each call. Directories
 * and files it returns are wrapped in the same adapter types.
 */
#region Using directives

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelnemex.Interfaces;

#endregion

namespace Pelnemex.Database.IO
{
    [System.Serializable()]
    public class StorageDirectoryInfo : IDirectoryInfoAdapter
    {
        private readonly DirectoryInfo directoryInfo;

        public StorageDirectoryInfo(DirectoryInfo directoryInfo)
        {
            this.directoryInfo = directoryInfo;
        }

        /// <summary>
        /// The path is used as given, and Storage.CreateDirectoryInfo converts separators before it
        /// calls here.
        /// </summary>
        public StorageDirectoryInfo(string path)
            : this(new DirectoryInfo(path))
        {

        }

        public void Create()
        {
            directoryInfo.Create();
        }

        public void Delete(bool recursiveDelete)
        {
            directoryInfo.Delete(recursiveDelete);
        }

        public IEnumerable<IFileInfoAdapter> GetFiles(string searchPattern)
        {
            // ToArray runs the search at call time, so later changes to the directory don't alter
            // the returned set. Each FileInfo is wrapped as a StorageFileInfo.
            return directoryInfo.GetFiles(searchPattern).Select(fi => new StorageFileInfo(fi)).ToArray();
        }

        public bool Exists => directoryInfo.Exists;

        /// <summary>
        /// A new wrapper is built on each access.
        /// </summary>
        public IDirectoryInfoAdapter Root => new StorageDirectoryInfo(directoryInfo.Root);

        public string Name => directoryInfo.Name;

        public string FullName => directoryInfo.FullName;

        public IDirectoryInfoAdapter Parent => new StorageDirectoryInfo(directoryInfo.Parent);
    }
}
