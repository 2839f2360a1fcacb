using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;

#if !SILVERLIGHT
using System.Windows;
#endif
using Pelnemex.Constants;
using Pelnemex.Interfaces;


namespace Pelnemex.SystemUtils.Storage
{
    /// <summary>
    /// Serves as a generic wrapper for various IIOAdapter implementations. 
    /// </summary>
    [Serializable]
    public abstract class IOAdapter : IIOAdapter
    {
        public abstract IDirectoryInfoAdapter CreateDirectoryInfo(string fullPath);

        public abstract IStorageCard GetStorageCard(string name);

        public abstract string GetAssemblyAbsoluteFolderPath();

        public abstract string CombinePaths(string path1, string path2);

        public abstract bool DirectoryExists(string fullPath);

        public abstract void CreateDirectory(string fullPath);

        public abstract Stream OpenFile(string filePath, IOFileMode fileMode, IOFileAccess accessMode);

        public abstract Stream OpenFile(string filePath, IOFileMode fileMode, IOFileAccess accessMode, IOFileShare shareMode);

        public abstract bool FileExists(string fullPath);

        public abstract void DeleteFile(string filePath);

        public abstract void MoveFile(string source, string destination);

        public abstract DateTime GetLastWriteTime(string path);

        public abstract void SetCurrentDirectory(string path);

        public abstract string GetDirectoryName(string path);

        public virtual Stream GetResourceStream(string assemblyName, string resourceName)
        {
            Assembly asm = Assembly.GetCallingAssembly();
            string uri = String.Format("{0}.{1}", assemblyName, resourceName);
            var retVal = asm.GetManifestResourceStream(uri);
            if (retVal == null)
            {
                throw (new System.Exception(String.Format("Resource: {0} not found in assembly", resourceName)));
            }
            return retVal;
        }

        public virtual void UpdateFile(string filePath, Stream stream)
        {
            using (var f1 = this.OpenFile(filePath, IOFileMode.Create, IOFileAccess.Write))
            {
                var data = new byte[stream.Length];
                int len;
                while ((len = stream.Read(data, 0, data.Length)) > 0)
                {
                    f1.Write(data, 0, len);
                }
            }
        }

        public abstract string DirectorySeparatorChar { get; }

        public abstract IFileInfoAdapter GetFileInfo(string filePath);
    }
}
