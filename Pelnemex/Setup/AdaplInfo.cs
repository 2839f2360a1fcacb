using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Pelnemex.Setup
{
    /// <summary>
    /// ADAPL forms interface, used to process ADAPL forms.
    /// </summary>
    [Serializable]
    public class AdaplInfo : TopPelnemexObject
    {
        /// <summary>
        /// Get adapter inherited from PelnemexFileIO.
        /// </summary>
        [IgnoreDataMember]
        public IIOAdapter StorageAdapter
        {
            get { return ioAdapter; }
            set { ioAdapter = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AdaplInfo()
            :
                this(null)
        {
        }

        /// <summary>
        /// Constructor setting adapter and filename.
        /// </summary>
        /// <param name="ioAdapter">IOAdapter to use</param>
        public AdaplInfo(IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
            // Set the IOAdapter required.
            this.ioAdapter = ioAdapter;
        }


        /// <summary>
        /// Constructor setting adapter and PhysicalPath, and that reads the file.
        /// </summary>
        /// <param name="ioAdapter">IOAdapter to use</param>
        /// <param name="pathName">Full path of object including @primary: or alternative identifier</param>
        public AdaplInfo(IIOAdapter ioAdapter, string pathName)
            :
                this(ioAdapter)
        {
            PhysicalPath = pathName;
            Reader(); // DEFAULT CHARACTER SET
        }

        /// <summary>
        /// Constructor setting PhysicalPath and adapter, and that reads the file.
        /// </summary>
        /// <param name="ioAdapter">IOAdapter to use</param>
        /// <param name="pathName">Full path of object including @primary: or alternative identifier</param>
        public AdaplInfo(string pathName, IIOAdapter ioAdapter)
            :
                this(ioAdapter)
        {
            PhysicalPath = pathName;
            Reader(); // DEFAULT CHARACTER SET
        }

        /// <summary>
        /// Delete the form.
        /// </summary>
        public override void Delete()
        {
            if (ioAdapter.FileExists(PhysicalPath))
                ioAdapter.DeleteFile(PhysicalPath);
        }

        /// <summary>
        /// Read the form.
        /// </summary>
        public override void Reader()
        {
            using (Stream stream = OpenObject())
            using (binaryReader = new BinaryReader(stream))
            {
                // DEFAULT CHARACTER SET
                pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                Reader(binaryReader, pelnemexFileIoCharacterSet);
            }
        }

        /// <summary>
        /// Read the form.
        /// </summary>
        public void Reader(string localFile)
        {
            using (Stream stream = OpenObject())
            using (binaryReader = new BinaryReader(stream))
            {
                if (!string.IsNullOrEmpty(localFile) &&
                    string.Compare(localFile, PhysicalPath, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    using (Stream localStream = ioAdapter.OpenFile(localFile, IOFileMode.Create, IOFileAccess.Write))
                    {
                        int objectLength = (int)binaryReader.BaseStream.Length;
                        localStream.Write(binaryReader.ReadBytes(objectLength), 0, objectLength);
                    }
                    binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
                }
                pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                Reader(binaryReader, pelnemexFileIoCharacterSet);
            }
        }

        /// <summary>
        /// Read the form.
        /// </summary>
        /// <param name="binaryReader">Stream to use</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Header size can be negative (for 32bit gui code) or positive (for 16bit text code).
            HeaderSize = binaryReader.ReadInt32();
            if (HeaderSize < 0)
            {
                AdaplType = Setup.Constants.AdaplTypeEnum.Code32Bit;
                HeaderSize = -1 - HeaderSize;
            }
            else
                AdaplType = Setup.Constants.AdaplTypeEnum.Code16Bit;
                
            long endHeader = binaryReader.BaseStream.Position + HeaderSize;

            TextIndex = 0;
            while (binaryReader.BaseStream.Position < endHeader)
            {
                string text = StringReadWithLimit(binaryReader, characterSet, HeaderSize);
                if (TextIndex < pelnemexObjectTextList.Count)
                    AddText(text);
            }
            pelnemexObjectName = ioAdapter.GetFileInfo(FileName).Name;

            CodeSize = binaryReader.ReadInt32();
            if (CodeSize < 0 || CodeSize > binaryReader.BaseStream.Length - binaryReader.BaseStream.Position)
                throw new InvalidDataException("Form code size exceeds the form file.");
            Code = new byte[CodeSize];
            Code = binaryReader.ReadBytes(CodeSize);

            AdaplData = new AdaplData(binaryReader);
            SymbolCount = binaryReader.ReadInt32();
            SymbolSize = binaryReader.ReadInt32();
            symbols = binaryReader.ReadBytes(SymbolCount * SymbolSize);
        }

        /// <summary>
        /// Write to file.
        /// </summary>
        public override void Writer()
        {
            using (Stream stream = ioAdapter.OpenFile(PhysicalPath, IOFileMode.Create, IOFileAccess.Write))
            using (var binaryWriter = new BinaryWriter(stream))
            {
                Writer(binaryWriter, pelnemexFileIoCharacterSet);
            }
        }

        /// <summary>
        /// Write to file.
        /// </summary>
        /// <param name="binaryWriter">Stream to use</param>
        /// <param name="characterSet">Character set specification</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            if (AdaplType == Setup.Constants.AdaplTypeEnum.Code32Bit)
                binaryWriter.Write(-1 - HeaderSize);
            else
                binaryWriter.Write(HeaderSize);
            long endHeader = binaryWriter.BaseStream.Position + HeaderSize;

            TextIndex = 0;
            while (binaryWriter.BaseStream.Position < endHeader && TextIndex < pelnemexObjectTextList.Count)
            {
                StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[TextIndex].Text);
                TextIndex++;
            }
            while (binaryWriter.BaseStream.Position < endHeader)
                binaryWriter.Write((byte)0);
            binaryWriter.Write(CodeSize);
            binaryWriter.Write(Code);
            binaryWriter.Write(AdaplData.DataSize);
            binaryWriter.Write(AdaplData.Data);
            binaryWriter.Write(SymbolCount);
            binaryWriter.Write(SymbolSize);
            binaryWriter.Write(symbols);
        }

        /// <summary>
        /// Get the file extension.
        /// </summary>
        public override string Extension
        {
            get { return ".bin"; }
        }

        /// <summary>
        /// Is it 16 or 32 bits
        /// </summary>
        public Setup.Constants.AdaplTypeEnum AdaplType { get; private set; }
        
        /// <summary>
        /// Get the header size.
        /// </summary>
        public int HeaderSize { get; private set; }

        /// <summary>
        /// Get code size
        /// </summary>
        public int CodeSize { get; private set; }

        /// <summary>
        /// Get code
        /// </summary>
        public byte[] Code { get; private set; }

        /// <summary>
        /// The symbol table as read, written back as it is.
        /// </summary>
        private byte[] symbols;

        /// <summary>
        /// Get the number of symbols.
        /// </summary>
        public int SymbolCount { get; private set; }

        /// <summary>
        /// Get the symbol size
        /// </summary>
        public int SymbolSize { get; private set; }

        /// <summary>
        /// Get the data
        /// </summary>
        public AdaplData AdaplData { get; private set; }

        /// <summary>
        /// Reload, nothing to do for an ADAPL form.
        /// </summary>
        public override void Reload()
        {
            return;
        }

        /// <summary>
        /// Validate, nothing to do for an ADAPL form.
        /// </summary>
        public override void Validate()
        {
            return;
        }
    }
}
