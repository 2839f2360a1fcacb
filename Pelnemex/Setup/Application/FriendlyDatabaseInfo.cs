/*
 * Holds one database entry's settings: its path, the names of its search, list and zoom screens, a
 * delete-original flag and an after-derival string. It reads and writes them in a binary record
 * format. Each property setter stores the new value and raises ObjectChanged only when the value
 * differs. Writer emits two header shorts, then the fields in a fixed order, then one extra record
 * per further text and one per access entry. Reader takes the same field sequence back in the same
 * order. Directory, DatabaseName and DatasetName are derived from the path through PelnemexPath.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using onrType = Pelnemex.Constants.ObjectType;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    [DataContract]
    public class FriendlyDatabaseInfo : PelnemexObject
    {
        /// <summary>
        /// Stored in the binary record as an Int32, where any nonzero value reads back as true.
        /// </summary>
        private bool deleteOriginal = false;
        private string databasePath = string.Empty;
        private string searchScreen = string.Empty;
        private string listScreen = string.Empty;
        private string zoomScreen = string.Empty;
        private string afterDerivalAdapl = string.Empty;

        public FriendlyDatabaseInfo()
        {
            // Writer puts this count into the record header, right after the object type.
            this.elementCount = 9;
        }

        /// <summary>
        /// Returns the path, so wherever this entry is shown as text its path is what appears.
        /// </summary>
        public override string ToString()
        {
            return DatabasePath;
        }

        [DataMember]
        public string DatabasePath
        {
            get
            {
                return databasePath;
            }

            set
            {
                if (databasePath != value)
                {
                    databasePath = value;
                    // Raised only after a real change, so assigning the current value again
                    // notifies nobody.
                    this.OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Passes this entry to the ObjectChanged handlers and does nothing when none are attached.
        /// </summary>
        private void OnObjectChanged()
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this);
            }
        }

        /// <summary>
        /// Unlike the SearchScreen setter, this neither compares the old value nor raises
        /// ObjectChanged.
        /// </summary>
        public void SetSearchScreen(string screen)
        {
            this.searchScreen = screen;
        }

        [DataMember]
        public string SearchScreen
        {
            get
            {
                return searchScreen;
            }

            set
            {
                if (searchScreen != value)
                {
                    searchScreen = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string ListScreen
        {
            get
            {
                return listScreen;
            }

            set
            {
                if (listScreen != value)
                {
                    listScreen = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public bool DeleteOriginal
        {
            get
            {
                return deleteOriginal;
            }

            set
            {
                if (deleteOriginal != value)
                {
                    deleteOriginal = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string ZoomScreen
        {
            get
            {
                return zoomScreen;
            }

            set
            {
                if (zoomScreen != value)
                {
                    zoomScreen = value;
                    this.OnObjectChanged();
                }
            }
        }

        [DataMember]
        public string AfterDerivalAdapl
        {
            get
            {
                return afterDerivalAdapl;
            }

            set
            {
                if (afterDerivalAdapl != value)
                {
                    afterDerivalAdapl = value;
                    this.OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Field order must match Writer's exactly, after its two header shorts; the second string
        /// goes into the first text entry, so the text list needs at least one entry. Fields are
        /// assigned directly, so reading raises no ObjectChanged.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            databasePath = PelnemexFileIO.StringReader(binaryReader, characterSet);
            this.pelnemexObjectTextList[0].Text = PelnemexFileIO.StringReader(binaryReader, characterSet);            
            searchScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);            
            listScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);            
            deleteOriginal = (binaryReader.ReadInt32() != 0);            
            zoomScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);            
            afterDerivalAdapl = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }

        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // Record header: the object type, then the element count, each as a short.
            binaryWriter.Write((short)onrType.FriendlyDatabase);
            binaryWriter.Write((short)elementCount);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, databasePath);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectTextList[0].Text);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, searchScreen);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, listScreen);
            binaryWriter.Write(deleteOriginal ? 1 : 0);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, zoomScreen);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, afterDerivalAdapl);            

            // Starts at 1 because entry 0 was written inline above; with three texts, two
            // FriendlyDatabaseText records of count 1 follow.
            for (int i = 1; i < this.pelnemexObjectTextList.Count; i++)
            {
                binaryWriter.Write((short)onrType.FriendlyDatabaseText);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectTextList[i].ToString());
            }

            foreach (AccessInfo accessInfo in AccessList)
            {
                // Each access entry's ObjectType is overwritten in place before it is written, so
                // the entry keeps this value afterwards.
                accessInfo.ObjectType = onrType.FriendlyDatabaseRole;
                accessInfo.Writer(binaryWriter, characterSet);
            }
        }

        /// <summary>
        /// MemberwiseClone copies the strings and the flag; the access list is then rebuilt from
        /// cloned entries, so editing the clone's access does not touch the original's.
        /// </summary>
        public object Clone()
        {
            FriendlyDatabaseInfo friendlyDatabaseInfo = (FriendlyDatabaseInfo)this.MemberwiseClone();
            friendlyDatabaseInfo.AccessList = new AccessInfoList();
            foreach (AccessInfo ai in this.AccessList)
            {
                friendlyDatabaseInfo.AccessList.Add((AccessInfo)ai.Clone());
            }

            return friendlyDatabaseInfo;
        }

        /// <summary>
        /// This and the two properties below parse databasePath again on every read; nothing is
        /// cached.
        /// </summary>
        public string Directory
        {
            get
            {
                PelnemexPath pelnemexPath = new PelnemexPath(databasePath);
                return pelnemexPath.DirectoryPath;
            }
        }

        public string DatabaseName
        {
            get
            {
                PelnemexPath pelnemexPath = new PelnemexPath(databasePath);
                return pelnemexPath.BaseName;
            }
        }

        public string DatasetName
        {
            get
            {
                PelnemexPath pelnemexPath = new PelnemexPath(databasePath);
                return pelnemexPath.CurrentDataset;                
            }
        }

        public override void Validate()
        {
        }
    }
}
