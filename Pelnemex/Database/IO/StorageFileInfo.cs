/*
 * Adapts a System.IO FileInfo to IFileInfoAdapter by forwarding reads of its name, location,
 * times, existence and read-only state.
 */
#region Using directives

using System;
using System.IO;
using Pelnemex.Interfaces;
using IOFile = System.IO.File;

#endregion

namespace Pelnemex.Database.IO
{
    [System.Serializable()]
    public class StorageFileInfo: IFileInfoAdapter
    {
        private readonly FileInfo fi;

        public StorageFileInfo(FileInfo fi)
        {
            this.fi = fi;
        }

        /// <summary>
        /// The path is not converted here, and Storage.GetFileInfo converts it first.
        /// </summary>
        public StorageFileInfo(string path): this(new FileInfo(path))
        {
            
        }

        public bool IsReadOnly => (fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly || fi.IsReadOnly;

        public string ChangeExtension(string newExtension)
        {
            // Only computes a path. For 'a.xml' and ".bak" it gives 'a.bak' in the same directory,
            // and the file on disk is not renamed.
            return Path.ChangeExtension(fi.FullName, newExtension);
        }

        public string FullName => fi.FullName;

        public string Extension => fi.Extension;

        public string DirectoryName => fi.DirectoryName;

        public string Name => fi.Name;

        public DateTime CreationTime => fi.CreationTime;

        public DateTime LastWriteTime => fi.LastWriteTime;

        public bool Exists => fi.Exists;
    }
}
