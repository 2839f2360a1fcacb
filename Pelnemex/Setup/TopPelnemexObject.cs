using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    /// <summary>
    /// A setup object that is stored in a file of its own (database, application, screen, job, ...):
    /// it knows its file and the IO adapter through which it reads and writes it.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class TopPelnemexObject : PelnemexObject
    {
        /// <summary>
        /// The IO adapter through which the object's file is read and written.
        /// </summary>
        [NonSerialized]
        protected IIOAdapter ioAdapter;

        /// <summary>
        /// The name of the object as its file stores it.
        /// </summary>
        protected string pelnemexObjectName;

        /// <summary>
        /// Constructor for TopPelnemexObject
        /// </summary>
        /// <param name="ioAdapter">The IO adapter for the object's file.</param>
        protected TopPelnemexObject(IIOAdapter ioAdapter)
        {
            // May be null, as when TextFile is built without an adapter, and it is not serialized.
            // It must therefore be set through IoAdapter before any file operation.
            this.ioAdapter = ioAdapter;
        }

        /// <summary>
        /// Gets or sets the IO adapter through which the object's file is read and written.
        /// </summary>
        [IgnoreDataMember]
        public IIOAdapter IoAdapter
        {
            get { return ioAdapter; }
            set { ioAdapter = value; }
        }

        /// <summary>
        /// Gets or sets the full path of the object's file.
        /// </summary>
        [DataMember]
        public string PhysicalPath { get; set; }

        /// <summary>
        /// Gets the full path of the object's file as this system writes it.
        /// </summary>
        public string FileName
        {
            get { return Pelnemex.Database.IO.Storage.SystemPath(PhysicalPath); }
        }

        /// <summary>
        /// Gets the name of the object: its file name without folder and extension.
        /// </summary>
        public string Name
        {
            // A null path gives an empty name instead of throwing.
            get { return Path.GetFileNameWithoutExtension(PhysicalPath ?? string.Empty); }
        }

        /// <summary>
        /// Gets whether the object's file is read from a URL, whose stream has no position.
        /// </summary>
        public bool IsUrl
        {
            get { return PhysicalPath != null && (PhysicalPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || PhysicalPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Gets or sets whether the object has changed since it was read or written.
        /// </summary>
        [IgnoreDataMember]
        public bool Modified { get; set; }

        /// <summary>
        /// Gets the extension of the object's file.
        /// </summary>
        public abstract string Extension { get; }

        /// <summary>
        /// Reads the object from its file.
        /// </summary>
        public abstract void Reader();

        /// <summary>
        /// Writes the object to its file.
        /// </summary>
        public abstract void Writer();

        /// <summary>
        /// Deletes the object's file.
        /// </summary>
        public virtual void Delete()
        {
            // Checking first means an absent file is never passed to DeleteFile.
            if (ioAdapter.FileExists(PhysicalPath))
            {
                ioAdapter.DeleteFile(PhysicalPath);
            }
        }

        /// <summary>
        /// Reads the object again from its file.
        /// </summary>
        public virtual void Reload()
        {
            // Subclasses may override this to do nothing, as TextFile does.
            Reader();
        }

        /// <summary>
        /// Writes the object to its file.
        /// </summary>
        public void Save()
        {
            Writer();
            // If Writer throws, this is not reached and the object stays marked as modified.
            Modified = false;
        }

        /// <summary>
        /// Writes the object to another file, which becomes its file.
        /// </summary>
        /// <param name="fileName">Full path of the new file.</param>
        public void SaveAs(string fileName)
        {
            // The path changes before saving, so it stays changed even if the save fails.
            PhysicalPath = fileName;
            Save();
        }

        /// <summary>
        /// Opens the object's file for reading.
        /// </summary>
        /// <returns>The stream of the file.</returns>
        protected Stream OpenObject()
        {
            return ioAdapter.OpenFile(PhysicalPath, IOFileMode.Open, IOFileAccess.Read);
        }
    }
}
