namespace Pelnemex.Setup.Database
{
    using System;
    using System.IO;
    using Pelnemex.Setup.Constants;

    /// <summary>
    /// A database in CBF format as the CBF records see it: its data file (.cbf), its base name
    /// and the address space (32 or 64 bit) its locations and sizes are written in.
    /// </summary>
    public class CbfDatabaseInfo : IDisposable
    {
        private readonly string physicalPath;
        private CbfDataFile cbfFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="CbfDatabaseInfo"/> class
        /// </summary>
        /// <param name="physicalPath">Path of the .cbf file of the database</param>
        /// <param name="addressSpace">Address space the file is written in</param>
        public CbfDatabaseInfo(string physicalPath, AddressSpace addressSpace = AddressSpace.Int32)
        {
            // An empty path is rejected with the same exception as null.
            if (string.IsNullOrEmpty(physicalPath))
            {
                throw new ArgumentNullException("physicalPath");
            }

            this.physicalPath = physicalPath;
            this.AddressSpace = addressSpace;
            this.BaseName = Path.GetFileNameWithoutExtension(physicalPath);
        }

        /// <summary>
        /// Gets the base name of the database (the name of its .cbf file without extension)
        /// </summary>
        public string BaseName { get; private set; }

        /// <summary>
        /// Gets the address space locations and sizes in the .cbf file are written in
        /// </summary>
        public AddressSpace AddressSpace { get; private set; }

        /// <summary>
        /// Gets the opened .cbf file (opened for reading and writing on first use);
        /// null when the file does not exist
        /// </summary>
        public CbfDataFile CbfFile
        {
            get
            {
                // While the file is missing this returns null, and it tries again on the next
                // access. Once opened, the same file is returned until Dispose.
                if (this.cbfFile == null && File.Exists(this.physicalPath))
                {
                    this.cbfFile = new CbfDataFile(this.physicalPath);
                }

                return this.cbfFile;
            }
        }

        /// <summary>
        /// Returns a copy of the database description; the copy opens the .cbf file itself when it needs it
        /// </summary>
        public object Clone()
        {
            // The copy does not share the open file, so disposing one does not close the other's
            // stream.
            return new CbfDatabaseInfo(this.physicalPath, this.AddressSpace)
            {
                BaseName = this.BaseName
            };
        }

        /// <summary>
        /// Closes the .cbf file if it is open
        /// </summary>
        public void Dispose()
        {
            if (this.cbfFile != null)
            {
                this.cbfFile.Dispose();
                // Clearing the field lets a later CbfFile access reopen the file, and a second
                // Dispose does nothing.
                this.cbfFile = null;
            }
        }

        /// <summary>
        /// The .cbf file of a database, with a reader and a writer over the same stream
        /// </summary>
        public sealed class CbfDataFile : IDisposable
        {
            private readonly FileStream stream;

            /// <summary>
            /// Opens the .cbf file for reading and writing (shared with other readers and writers)
            /// </summary>
            /// <param name="path">Path of the .cbf file</param>
            internal CbfDataFile(string path)
            {
                // FileShare.ReadWrite lets clones and other processes open the same file at the
                // same time.
                this.stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                // Reader and writer share one stream and one position, so a read continues where
                // the last write ended.
                this.Reader = new BinaryReader(this.stream);
                this.Writer = new BinaryWriter(this.stream);
            }

            /// <summary>
            /// Gets the reader over the .cbf file
            /// </summary>
            public BinaryReader Reader { get; private set; }

            /// <summary>
            /// Gets the writer over the .cbf file
            /// </summary>
            public BinaryWriter Writer { get; private set; }

            /// <summary>
            /// Flushes and closes the file
            /// </summary>
            public void Dispose()
            {
                // Buffered bytes are flushed before the stream closes, so they reach the file.
                this.Writer.Flush();
                this.stream.Dispose();
            }
        }
    }
}
