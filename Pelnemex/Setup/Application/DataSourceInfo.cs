using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Pelnemex.Interfaces;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// This class defines a datasource
    /// </summary>
    [Serializable, DataContract]
    public class DataSourceInfo : PelnemexObject
    {
        #region Private Variables

        private string id;
        private DatabaseType databaseType = DatabaseType.NormalDatabase;
        private string directory = string.Empty;
        private string helpKey = string.Empty;
        private ScreenList searchScreenList = new ScreenList();
        private ScreenList listScreenList = new ScreenList();
        private ScreenList detailScreenList = new ScreenList();
        private MethodInfoList methodList = new MethodInfoList();
        private OutputInfoList outputJobList = new OutputInfoList();
        private ExportInfoList exportJobList = new ExportInfoList();
        private FriendlyDatabaseInfoList friendlyDatabaseList = new FriendlyDatabaseInfoList();
        private string databaseName = string.Empty;
        private string datasetName = string.Empty;
        private string adaplCommand = string.Empty;
        private string adaplArguments = string.Empty;
        private string shellCommand = string.Empty;
        private string shellArguments = string.Empty;
        private PrivateCloudInfoList privateCloudInfoList = new PrivateCloudInfoList();
        private ITaskInfoCollection taskList = new TaskInfoCollection();
        private IConnectEntitiesCollection connectEntitiesList = new ConnectEntitiesCollection();

        #endregion

        #region Constructor

        /// <summary>
        /// This contructor creates a new instance of DataSourceInfo
        /// </summary>
        public DataSourceInfo()
        {
            // The id is read and written only when the count exceeds 13, so a new data source
            // leaves it out until Id is assigned.
            elementCount = 13;
        }

        /// <summary>
        /// Occurs when DatabaseType changes
        /// </summary>
        [field: NonSerializedAttribute]
        public event EventHandler DatabaseTypeChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The id of the datasource
        /// </summary>
        [DataMember]
        public override string Id
        {
            // With no stored id, a key is built on every call from the first non-empty text plus
            // "~" and the full path, e.g. "Books~" followed by the path. With no text, only the
            // path is returned. The key is never stored, so it follows any later change to the
            // texts or path.
            get
            {
                // If the item has no id, create one from the description conatenated with the save location
                if (string.IsNullOrEmpty(id))
                {
                    // Find the first not empty description (this can be a problem if only the description in a different language has been changed)
                    string ret = string.Empty;
                    ILanguageText languageText = TextList.FirstOrDefault(t => !string.IsNullOrEmpty(t.Text));
                    if (languageText != null)
                    {
                        ret += languageText.Text + "~";
                    }
                    ret += PelnemexPath.PelnemexFullPath(Directory, DatabaseName, DatasetName);
                    return ret;
                }
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnObjectChanged(this);
                    // Raising the count to 14 makes Writer save the id. An id set here therefore
                    // persists, while a derived one never does.
                    elementCount = Math.Max(elementCount, 14);
                }
            }
        }
        /// <summary>
        /// Return the ID of this datasource
        /// </summary>
        /// <returns>The ID of the datasource</returns>
        public string GetId()
        {
            // Unlike Id, this returns the raw field, which is null when nothing was assigned or
            // read.
            return id;
        }

        /// <summary>
        /// Type of the datasource
        /// </summary>
        [DataMember]
        public DatabaseType DatabaseType
        {
            get
            {
                return databaseType;
            }
            set
            {
                if (databaseType != value)
                {
                    databaseType = value;
                    // DatabaseTypeChanged subscribers are notified before the general
                    // ObjectChanged listeners.
                    if (DatabaseTypeChanged != null)
                    {
                        DatabaseTypeChanged(this, new EventArgs());
                    }
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        private void OnObjectChanged()
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this);
            }
        }

        /// <summary>
        /// Directory where datasource resides
        /// </summary>
        [DataMember]
        public string Directory
        {
            get
            {
                // Reads are trimmed, but the setter compares and stores the raw value, so a
                // whitespace-only change still raises ObjectChanged.
                return directory.Trim();
            }
            set
            {
                if (directory != value)
                {
                    directory = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Helpkey
        /// </summary>
        [DataMember]
        public string HelpKey
        {
            get
            {
                return helpKey;
            }
            set
            {
                if (helpKey != value)
                {
                    helpKey = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// List of search screens
        /// </summary>
        [DataMember]
        public ScreenList SearchScreenList
        {
            get
            {
                return searchScreenList;
            }
            private set
            {
                // The private setters let Clone give the copy its own screen lists.
                searchScreenList = value;
            }
        }

        /// <summary>
        /// List of list screens
        /// </summary>
        [DataMember]
        public ScreenList ListScreenList
        {
            get
            {
                return listScreenList;
            }
            private set
            {
                listScreenList = value;
            }
        }

        /// <summary>
        /// Add a screen to the datasource
        /// </summary>
        /// <param name="screenName">Name of screen to add</param>
        public void AddDetailScreen(string screenName)
        {
            detailScreenList.Add(screenName);
            OnObjectChanged();
        }

        /// <summary>
        /// List of detail screens
        /// </summary>
        [DataMember]
        public ScreenList DetailScreenList
        {
            get
            {
                return detailScreenList;
            }
            private set
            {
                detailScreenList = value;
            }
        }

        /// <summary>
        /// List of methods
        /// </summary>
        [DataMember]
        public MethodInfoList MethodList
        {
            get
            {
                return methodList;
            }
            set
            {
                // Replacing a list hooks none of its items and raises no ObjectChanged.
                methodList = value;
            }
        }

        /// <summary>
        /// List of output jobs
        /// </summary>
        [DataMember]
        public OutputInfoList OutputJobList
        {
            get
            {
                return outputJobList;
            }
            set
            {
                outputJobList = value;
            }
        }

        /// <summary>
        /// List of export jobs
        /// </summary>
        [DataMember]
        public ExportInfoList ExportJobList
        {
            get
            {
                return exportJobList;
            }
            set
            {
                exportJobList = value;
            }
        }
        /// <summary>
        /// List of references to other databases
        /// </summary>
        [DataMember]
        public FriendlyDatabaseInfoList FriendlyDatabaseList
        {
            get
            {
                return friendlyDatabaseList;
            }
            set
            {
                friendlyDatabaseList = value;
            }
        }

        /// <summary>
        /// Name of database linked to this datasource
        /// </summary>
        [DataMember]
        public string DatabaseName
        {
            get
            {
                return databaseName;
            }
            set
            {
                if (value != databaseName)
                {
                    databaseName = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Name of the dataset linked to this datasource
        /// </summary>
        [DataMember]
        public string DatasetName
        {
            get
            {
                return datasetName;
            }
            set
            {
                if (value != datasetName)
                {
                    datasetName = value;
                    OnObjectChanged();
                }
            }
        }
        
        /// <summary>
        /// Only present if DatabaseType = Adapl otherwise empty
        /// </summary>
        [DataMember]
        public string AdaplCommand
        {
            get
            {
                return adaplCommand;
            }
            set
            {
                // This setter and the three below raise ObjectChanged on every assignment, even
                // with the same value. Writer saves the Adapl pair only for AdaplCommand, and the
                // Shell pair only for ShellCommand.
                adaplCommand = value;
                OnObjectChanged();
            }
        }

        /// <summary>
        /// Only present if DatabaseType = Adapl otherwise empty
        /// </summary>
        [DataMember]
        public string AdaplArguments
        {
            get
            {
                return adaplArguments;
            }
            set
            {
                adaplArguments = value;
                OnObjectChanged();
            }
        }

        /// <summary>
        /// Only present if DatabaseType = Shell otherwise empty
        /// </summary>
        [DataMember]
        public string ShellCommand
        {
            get
            {
                return shellCommand;
            }
            set
            {
                shellCommand = value;
                OnObjectChanged();
            }
        }

        /// <summary>
        /// Only present if DatabaseType = Shell otherwise empty
        /// </summary>
        [DataMember]
        public string ShellArguments
        {
            get
            {
                return shellArguments;
            }
            set
            {
                shellArguments = value;
                OnObjectChanged();
            }
        }

        /// <summary>
        /// List of PrivateClouds
        /// </summary>
        [DataMember]
        public PrivateCloudInfoList PrivateCloudInfoList
        {
            get
            {
                return privateCloudInfoList;
            }
            set
            {
                privateCloudInfoList = value;
            }
        }

        /// <summary>
        /// A list of Tasks belonging to a datasource
        /// </summary>
        [DataMember]
        public ITaskInfoCollection TaskList
        {
            get
            {
                return taskList;
            }
            set
            {
                taskList = value;
            }
        }

        /// <summary>
        /// List of ConnectEntities
        /// </summary>
        [DataMember]
        public IConnectEntitiesCollection ConnectEntitiesList
        {
            get
            {
                return connectEntitiesList;
            }
            set
            {
                connectEntitiesList = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Move the position of a method in the list of methods
        /// </summary>
        /// <param name="source">Method to move</param>
        /// <param name="destination">Method before which the source method will be placed</param>
        public void MoveMethod(MethodInfo source, MethodInfo destination)
        {
            // Because source is removed first, the destination index is taken afterwards, so
            // source lands directly before destination. Destination must still be in the list
            // after the removal, so the same item cannot be passed for both. A source not already
            // in the list is simply inserted.
            methodList.Remove(source);

            methodList.Insert(methodList.IndexOf(destination), source);
            OnObjectChanged();
        }

        /// <summary>
        /// Move the position of an output job in the list of output jobs
        /// </summary>
        /// <param name="source">Output job to move</param>
        /// <param name="destination">Output job before which the source output job will be placed</param>
        public void MoveOutputJob(OutputInfo source, OutputInfo destination)
        {
            // Same order and precondition as MoveMethod.
            outputJobList.Remove(source);

            outputJobList.Insert(outputJobList.IndexOf(destination), source);
            OnObjectChanged();
        }
        /// <summary>
        /// Move the position of a Friendly Database in the list of Friendly Databases
        /// </summary>
        /// <param name="source">Friendly Database to move</param>
        /// <param name="destination">Friendly Database before which the source Friendly Database will be placed</param>
        public void MoveFriendlyDatabase(FriendlyDatabaseInfo source, FriendlyDatabaseInfo destination)
        {
            // Same order and precondition as MoveMethod.
            friendlyDatabaseList.Remove(source);

            friendlyDatabaseList.Insert(friendlyDatabaseList.IndexOf(destination), source);
            OnObjectChanged();
        }

        public void MoveDetailScreen(int source, int destination)
        {
            // Destination is an index into the list after the removal, from 0 to Count - 1. Moving
            // 0 to 2 in [A, B, C] gives [B, C, A].
            string screen = detailScreenList[source];
            detailScreenList.RemoveAt(source);
            detailScreenList.Insert(destination, screen);
            OnObjectChanged();
        }

        /// <summary>
        /// Move the position of an export job in the list of export jobs
        /// </summary>
        /// <param name="source">Extport job to move</param>
        /// <param name="destination">Export job before which the source export job will be placed</param>
        public void MoveExportJob(ExportInfo source, ExportInfo destination)
        {
            exportJobList.Remove(source);

            // For this List-based type, a missing destination makes IndexOf return -1 and Insert
            // throw ArgumentOutOfRangeException.
            exportJobList.Insert(exportJobList.IndexOf(destination), source);
            OnObjectChanged();
        }

        /// <summary>
        /// Read the DataSource details from the BinaryReader
        /// </summary>
        /// <param name="binaryReader">BinaryReader linked to a file</param>
        /// <param name="characterSet">Character set</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // This reads from just after the record header, in Writer's order: type, first text,
            // two type-dependent strings, help key, then the id when present.
            databaseType = (DatabaseType)binaryReader.ReadInt16();
            // Text 0 must already exist. Writer stores the other texts as separate type 19
            // records.
            pelnemexObjectTextList[0].Text = PelnemexFileIO.StringReader(binaryReader, characterSet);
            string firstParam = PelnemexFileIO.StringReader(binaryReader, characterSet);
            string secondParam = PelnemexFileIO.StringReader(binaryReader, characterSet);
            // For any other type, both strings are still consumed so the stream stays aligned, but
            // they are not kept.
            switch (databaseType)
            {
                case DatabaseType.NormalDatabase:
                    directory = firstParam;
                    // The second string has the form "database>dataset", so "books>main" gives
                    // "books" and "main". Only a '>' after the first character splits, so ">main"
                    // is kept whole as the database name.
                    int separatorIndex = secondParam.IndexOf('>');
                    if(separatorIndex > 0)
                    {
                        databaseName = secondParam.Substring(0, separatorIndex);
                        datasetName = secondParam.Substring(separatorIndex + 1);
                    } 
                    else
                    {
                        databaseName = secondParam;
                        datasetName = string.Empty;
                    }
                    break;
                case DatabaseType.AdaplCommand:
                    adaplCommand = firstParam;
                    adaplArguments = secondParam;
                    break;
                case DatabaseType.ShellCommand:
                    shellCommand = firstParam;
                    shellArguments = secondParam;
                    break;
            }
            helpKey = PelnemexFileIO.StringReader(binaryReader, characterSet);
            // A record with 13 or fewer elements carries no id, so the field keeps its current
            // value.
            if (elementCount > 13)
            {
                id = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
        }

        /// <summary>
        /// Write the DataSource details to a BinaryWriter
        /// </summary>
        /// <param name="binaryWriter">BinaryWrite linked to a file</param>
        /// <param name="characterSet">Character set</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // If we don't have a datasource id yet then make the new element follow the same principle as there were no new elements before.
            if (string.IsNullOrWhiteSpace(id))
            {
                elementCount = Math.Max(elementCount, 13);
            }
            // Record header: type 1 and the element count, followed by the layout Reader expects.
            binaryWriter.Write((short)1);
            binaryWriter.Write((short)elementCount);
            binaryWriter.Write((short)databaseType);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[0].Text);
            switch (databaseType)
            {
                case DatabaseType.AdaplCommand:
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, adaplCommand);
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, adaplArguments);
                    break;
                case DatabaseType.ShellCommand:
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, shellCommand);
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, shellArguments);
                    break;
                // Every type other than Adapl and Shell is written as a path, the inverse of
                // Reader's split. The dataset is joined with '>' only when present, e.g. "books"
                // and "main" become "books>main".
                default:
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, directory);
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, string.IsNullOrEmpty(datasetName) ? databaseName : databaseName + ">" + datasetName);
                    break;
            }
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, helpKey);

            // Save the defined id in the file.
            if (elementCount > 13)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, id);
            }

            // All screen records are type 3 and told apart only by position: search first, then
            // list, then each detail screen. The search and list slots are always written, as
            // empty strings when missing, so the detail screens keep their positions. Only the
            // first search and list screen is saved, and nothing is written when all three lists
            // are empty.
            if (searchScreenList.Count > 0 || listScreenList.Count > 0 || detailScreenList.Count > 0)
            {
                binaryWriter.Write((short)3);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, searchScreenList.Count > 0 ? searchScreenList[0].ToString() : string.Empty);

                binaryWriter.Write((short)3);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, listScreenList.Count > 0 ? listScreenList[0].ToString() : string.Empty);

                foreach (string screenName in detailScreenList)
                {
                    binaryWriter.Write((short)3);
                    binaryWriter.Write((short)1);
                    PelnemexFileIO.StringWriter(binaryWriter, characterSet, screenName);

                }
            }

            foreach (MethodInfo methodInfo in methodList)
            {
                methodInfo.Writer(binaryWriter, characterSet);
            }

            foreach (OutputInfo outputJobInfo in outputJobList)
            {
                outputJobInfo.Writer(binaryWriter, characterSet);
            }
            // Text 0 went into the header. The rest follow as type 19 records, one text each.
            for(int i = 1; i < pelnemexObjectTextList.Count; i++)
            {
                binaryWriter.Write((short)19);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].Text);
            }

            foreach (AccessInfo accessInfo in AccessList)
            {
                // Retagging changes the entry held in AccessList itself.
                accessInfo.ObjectType = ObjectType.DataSourceRole;
                accessInfo.Writer(binaryWriter, characterSet);
            }

            foreach (ExportInfo exportInfo in exportJobList)
            {
                exportInfo.Writer(binaryWriter, characterSet);
            }
            foreach (FriendlyDatabaseInfo friendlyDatabaseInfo in friendlyDatabaseList)
            {
                friendlyDatabaseInfo.Writer(binaryWriter, characterSet);
            }
            foreach (PrivateCloudInfo privateCloudInfo in privateCloudInfoList)
            {
              privateCloudInfo.Writer(binaryWriter, characterSet);
            }

            foreach (TaskInfo task in taskList)
            {
              task.Writer(binaryWriter, characterSet);
            }

            foreach (ConnectEntities connectEntities in connectEntitiesList)
            {
              connectEntities.Writer(binaryWriter, characterSet);
            }
        }

        /// <summary>
        /// Add a method
        /// </summary>
        /// <param name="methodInfo">Object to add</param>
        public void AddMethod(MethodInfo methodInfo)
        {
            // Unlike AppendMethod, this does not hook the method's ObjectChanged, so later edits
            // to it are not passed on.
            methodList.Add(methodInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// The Insert methods below likewise leave the item's ObjectChanged unhooked.
        /// </summary>
        public void InsertMethod(MethodInfo methodInfo, int index)
        {
            methodList.Insert(index, methodInfo);
            OnObjectChanged();
        }

        public void InsertOutputJob(OutputInfo outputJobInfo, int index)
        {
            outputJobList.Insert(index, outputJobInfo);
            OnObjectChanged();
        }

        public void InsertExportJob(ExportInfo exportJobInfo, int index)
        {
            exportJobList.Insert(index, exportJobInfo);
            OnObjectChanged();
        }

        public void InsertDetailScreen(string screenName, int index)
        {
            detailScreenList.Insert(index, screenName);
            OnObjectChanged();
        }

        public void InsertFriendlyDatabase(FriendlyDatabaseInfo friendlyDatabaseInfo, int index)
        {
            friendlyDatabaseList.Insert(index, friendlyDatabaseInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Add an object to the list of output jobs
        /// </summary>
        public void AppendOutputJob(OutputInfo outputJobInfo)
        {
            // Assignment replaces any handler the job already had, so changes reach only the data
            // source it was appended to last.
            outputJobInfo.ObjectChanged = DataSourceInfo_ObjectChanged;
            outputJobList.Add(outputJobInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Add an object to the list of export jobs
        /// </summary>
        public void AppendExportJob(ExportInfo exportJobInfo)
        {
            exportJobInfo.ObjectChanged = DataSourceInfo_ObjectChanged;
            exportJobList.Add(exportJobInfo);
            OnObjectChanged();
        }

        public void AppendDetailScreen(string screen)
        {
            detailScreenList.Add(screen);
            OnObjectChanged();
        }

        /// <summary>
        /// Add an object to the list of friendly databases
        /// </summary>
        public void AppendFriendlyDatabase(FriendlyDatabaseInfo friendlyDatabaseInfo)
        {
            friendlyDatabaseInfo.ObjectChanged = DataSourceInfo_ObjectChanged;
            friendlyDatabaseList.Add(friendlyDatabaseInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Add an object to the list of methods
        /// </summary>
        /// <param name="methodInfo">method to add</param>
        public void AppendMethod(MethodInfo methodInfo)
        {
            methodInfo.ObjectChanged = DataSourceInfo_ObjectChanged;
            methodList.Add(methodInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Add an object to the list of tasks
        /// </summary>
        /// <param name="taskInfo">Task to add</param>
        public void AppendTaskInfo(ITaskInfo taskInfo)
        {
            ((IPelnemexFileIO)taskInfo).ObjectChanged = DataSourceInfo_ObjectChanged;
            // The direct cast above throws InvalidCastException when the task does not implement
            // IPelnemexFileIO.
            taskList.Add(taskInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Add an object to the list of Connecctions
        /// </summary>
        /// <param name="connectEntities">Connection to add</param>
        public void AppendConnectEntities(IConnectEntities connectEntities)
        {
            ((IPelnemexFileIO)connectEntities).ObjectChanged = DataSourceInfo_ObjectChanged;
            // The direct cast above throws InvalidCastException when the object does not implement
            // IPelnemexFileIO.
            connectEntitiesList.Add(connectEntities);
            OnObjectChanged();
        }

        /// <summary>
        /// Create new FriendlyDatabases object
        /// </summary>
        public FriendlyDatabaseInfo CreateFriendlyDatabase()
        {
            // The entry is hooked and added before it is returned, so the caller fills it in
            // place.
            FriendlyDatabaseInfo friendlyDatabaseInfo = new FriendlyDatabaseInfo();

            friendlyDatabaseInfo.ObjectChanged = DataSourceInfo_ObjectChanged;
            friendlyDatabaseList.Add(friendlyDatabaseInfo);
            OnObjectChanged();

            return friendlyDatabaseInfo;
        }

        /// <summary>
        /// Remove a Method object
        /// </summary>
        /// <param name="methodInfo">Method object to remove</param>
        public void Delete(MethodInfo methodInfo)
        {
            methodList.Remove(methodInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Clear the Method list
        /// </summary>
        public void ClearMethodList()
        {
            methodList.Clear();
            OnObjectChanged();
        }
        /// <summary>
        /// Remove an output job object
        /// </summary>
        /// <param name="outputJobInfo">Output job object to remove</param>
        public void Delete(OutputInfo outputJobInfo)
        {
            outputJobList.Remove(outputJobInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Clear the output job list
        /// </summary>
        public void ClearOutputJobList()
        {
            outputJobList.Clear();
            OnObjectChanged();
        }

        /// <summary>
        /// Remove an export job object
        /// </summary>
        /// <param name="exportJobInfo">Export job object to remove</param>
        public void Delete(ExportInfo exportJobInfo)
        {
            exportJobList.Remove(exportJobInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Remove a Task
        /// </summary>
        /// <param name="taskInfo">Task to remove</param>
        public void Delete(ITaskInfo taskInfo)
        {
            taskList.Remove(taskInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Remove a ConnectEntities object
        /// </summary>
        /// <param name="connectEntities">ConnectEntities to remove</param>
        public void Delete(IConnectEntities connectEntities)
        {
            connectEntitiesList.Remove(connectEntities);
            OnObjectChanged();
        }
        /// <summary>
        /// Clear the export job list
        /// </summary>
        public void ClearExportJobList()
        {
            exportJobList.Clear();
            OnObjectChanged();
        }

        /// <summary>
        /// Remove a  friendly database object
        /// </summary>
        /// <param name="friendlyDatabaseInfo">Friendly database object to remove</param>
        public void Delete(FriendlyDatabaseInfo friendlyDatabaseInfo)
        {
            friendlyDatabaseList.Remove(friendlyDatabaseInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Remove a screen from the detail screen list
        /// </summary>
        /// <param name="screenInfo">Screen to remove</param>
        public void Delete(ScreenInfo screenInfo)
        {
            // Only the first entry with this name is removed. ObjectChanged is raised even when no
            // entry matched.
            detailScreenList.Remove(screenInfo.Name);
            OnObjectChanged();
        }

        // Clears the list and detail screens, so the screens can be set separately before the screen objects are available
        public void ClearScreens()
        {
            // Search screens are left in place.
            listScreenList.Clear();
            detailScreenList.Clear();
            OnObjectChanged();
        }

        /// <summary>
        /// Remove a list screen from the datasource
        /// </summary>
        /// <param name="screenInfo">Screen to remove</param>
        public void DeleteListScreen(ScreenInfo screenInfo)
        {
            listScreenList.Remove(screenInfo.Name);
            OnObjectChanged();
        }
        /// <summary>
        /// Remove a list screen from the datasource
        /// </summary>
        /// <param name="screenName">Name of screen to remove</param>
        public void DeleteListScreen(string screenName)
        {
            listScreenList.Remove(screenName);
            OnObjectChanged();
        }

        /// <summary>
        /// Remove a detail screen from the datasource
        /// </summary>
        /// <param name="screenName">Name of screen to remove</param>
        public void DeleteDetailScreen(string screenName)
        {
            detailScreenList.Remove(screenName);
            OnObjectChanged();
        }
        /// <summary>
        /// Remove a search screen from the datasource
        /// </summary>
        /// <param name="screenName">Name of screen to remove</param>
        public void DeleteSearchScreen(string screenName)
        {
            searchScreenList.Remove(screenName);
            OnObjectChanged();
        }
        /// <summary>
        /// Clear the friendly database list
        /// </summary>
        public void ClearFriendlyDatabaseList()
        {
            friendlyDatabaseList.Clear();
            OnObjectChanged();
        }

        /// <summary>
        /// Remove a PrivateCloud object
        /// </summary>
        /// <param name="privateCloudInfo">PrivateCloud object to remove</param>
        public void Delete(PrivateCloudInfo privateCloudInfo)
        {
            privateCloudInfoList.Remove(privateCloudInfo);
            OnObjectChanged();
        }


        /// <summary>
        /// Remove a screen from the detail screen list
        /// </summary>
        /// <param name="screenName">The name of the screen to remove</param>
        /// <returns>true if the screen was removed, false if not</returns>
        public bool RemoveDetailScreen(string screenName)
        {
            // Returning right after the removal keeps the foreach from continuing over a changed
            // list, which would throw InvalidOperationException. Matching is case-sensitive,
            // unlike SetScreen.
            foreach (string screen in detailScreenList)
            {
                if (screen == screenName)
                {
                    detailScreenList.Remove(screen);
                    OnObjectChanged();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Remove a list screen
        /// </summary>
        /// <returns>true if the screen was removed</returns>
        public bool RemoveListScreen()
        {
            // Always returns true, even when the list was already empty.
            listScreenList.Clear();
            OnObjectChanged();
            return true;
        }

        /// <summary>
        /// Remove all the screens from the datasource
        /// </summary>
        /// <returns>true</returns>
        public bool RemoveScreenList()
        {
            // Runs from the end so each index stays valid while items are removed. With
            // duplicates, Remove may take an earlier equal string, but the list still ends up
            // empty. One ObjectChanged is raised per screen, and search screens are not touched.
            for (int screenCount = detailScreenList.Count - 1; screenCount >= 0; screenCount--)
            {
                string screen = detailScreenList[screenCount];
                detailScreenList.Remove(screen);
                OnObjectChanged();

            }
            if (listScreenList.Count > 0)
            {
                listScreenList.Clear();
                RemoveListScreen();
                OnObjectChanged();
            }

            return true;
        }

        /// <summary>
        /// Remove a method from the method list
        /// </summary>
        /// <param name="methodName">The name of the method to remove</param>
        /// <returns>true if the method was found and removed, false if not</returns>
        public bool RemoveMethod(string methodName)
        {
            // Only the first method whose description matches is removed. Returning at once keeps
            // the foreach valid.
            foreach (MethodInfo method in methodList)
            {
                if (method.ContainsDescription(methodName))
                {
                    methodList.Remove(method);
                    OnObjectChanged();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Remove all the methods from the method list
        /// </summary>
        /// <returns>true</returns>
        public bool RemoveMethodList()
        {
            // Raises one ObjectChanged per removed method and none for an empty list. The other
            // Remove...List methods follow the same pattern.
            for (int methodCount = methodList.Count - 1; methodCount >= 0; methodCount--)
            {
                MethodInfo method = methodList[methodCount];
                methodList.Remove(method);
                OnObjectChanged();
            }
            return true;
        }
        /// <summary>
        /// Remove method from method list
        /// </summary>
        /// <param name="methodInfo">Method to remove</param>
        public void RemoveMethod(MethodInfo methodInfo)
        {
            methodList.Remove(methodInfo);
            OnObjectChanged();
        }

        /// <summary>
        /// Remove output job from output job list
        /// </summary>
        /// <param name="outputJobInfo">output job to remove</param>
        public void RemoveOutputJob(OutputInfo outputJobInfo)
        {
            outputJobList.Remove(outputJobInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Remove all output jobs from output job list
        /// </summary>
        public void RemoveOutputJobList()
        {
            for (int outputJobCount = outputJobList.Count - 1; outputJobCount >= 0; outputJobCount--)
            {
                OutputInfo outputJob = outputJobList[outputJobCount];
                outputJobList.Remove(outputJob);
                OnObjectChanged();
            }
        }
        /// <summary>
        /// Remove export job from export job list
        /// </summary>
        /// <param name="exportJobInfo">Export job to remove</param>
        public void RemoveExportJob(ExportInfo exportJobInfo)
        {
            exportJobList.Remove(exportJobInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Remove all export jobs from export job list
        /// </summary>
        public void RemoveExportJobList()
        {
            for (int exportJobCount = exportJobList.Count - 1; exportJobCount >= 0; exportJobCount--)
            {
                ExportInfo exportJob = exportJobList[exportJobCount];
                exportJobList.Remove(exportJob);
                OnObjectChanged();
            }
        }

        /// <summary>
        /// Remove friendly database from friendly database list
        /// </summary>
        /// <param name="friendlyDatabaseInfo">friendly database to remove</param>
        public void RemoveFriendlyDatabase(FriendlyDatabaseInfo friendlyDatabaseInfo)
        {
            friendlyDatabaseList.Remove(friendlyDatabaseInfo);
            OnObjectChanged();
        }
        /// <summary>
        /// Remove all friendly databases from friendly database list
        /// </summary>
        public void RemoveFriendlyDatabaseList()
        {
            for (int friendlyDatabaseCount = friendlyDatabaseList.Count - 1; friendlyDatabaseCount >= 0; friendlyDatabaseCount--)
            {
                FriendlyDatabaseInfo friendlyDatabase = friendlyDatabaseList[friendlyDatabaseCount];
                friendlyDatabaseList.Remove(friendlyDatabase);
                OnObjectChanged();
            }
        }

        /// <summary>
        /// Insert the new method before the existing method supplied
        /// </summary>
        /// <param name="existingMethod">The existing method before which to insert the new method</param>
        /// <param name="newMethod">The method to insert</param>
        public void InsertMethod(MethodInfo existingMethod, MethodInfo newMethod)
        {
            // count tracks the position of method, so the new method lands directly before
            // existingMethod. When existingMethod is absent, nothing is inserted and no change is
            // raised. Returning at once keeps the foreach valid.
            int count = 0;
            foreach (MethodInfo method in methodList)
            {
                if (existingMethod == method)
                {
                    methodList.Insert(count, newMethod);
                    OnObjectChanged();
                    return;
                }
                count++;
            }
        }

        /// <summary>
        /// Remove a screen from a method
        /// </summary>
        /// <param name="methodName">The method to remove the screen from</param>
        /// <param name="screenName">The name of the screen to remove</param>
        /// <returns>true if the screen was removed, false if not</returns>
        public bool RemoveScreenFromMethod(string methodName, string screenName)
        {
            // Only the first method whose description matches is tried. Its result is returned
            // even when false, without trying later methods.
            foreach (MethodInfo method in methodList)
            {
                if (method.ContainsDescription(methodName))
                {
                    return method.RemoveDetailScreen(screenName);
                }
            }
            return false;
        }
        #endregion

        #region Clone Methods

        public Object Clone()
        {
            // MemberwiseClone copies list references too. Each list is replaced below so that
            // editing the copy's lists leaves the original's untouched.
            DataSourceInfo dataSourceInfo = (DataSourceInfo)this.MemberwiseClone();
            // Without this reset, a type change on the copy would call the original's subscribers.
            dataSourceInfo.DatabaseTypeChanged = null;
            dataSourceInfo.SearchScreenList = (ScreenList)searchScreenList.Clone();
            dataSourceInfo.ListScreenList = (ScreenList)listScreenList.Clone();
            dataSourceInfo.DetailScreenList = (ScreenList)detailScreenList.Clone();
            // Private clouds, tasks and connections get new lists but share their items with the
            // original. The lists after these are filled with clones.
            dataSourceInfo.PrivateCloudInfoList = new PrivateCloudInfoList();
            foreach (PrivateCloudInfo privateCloudInfo in privateCloudInfoList)
            {
                dataSourceInfo.PrivateCloudInfoList.Add(privateCloudInfo);
            }
            dataSourceInfo.TaskList = new TaskInfoCollection();
            foreach (TaskInfo task in taskList)
            {
                dataSourceInfo.TaskList.Add(task);
            }
            dataSourceInfo.ConnectEntitiesList = new ConnectEntitiesCollection();
            foreach (ConnectEntities connectEntities in connectEntitiesList)
            {
                dataSourceInfo.ConnectEntitiesList.Add(connectEntities);
            }
            dataSourceInfo.AccessList = new AccessInfoList();
            foreach (AccessInfo accessInfo in AccessList)
            {
                dataSourceInfo.AccessList.Add((AccessInfo)accessInfo.Clone());
            }
            dataSourceInfo.ExportJobList = new ExportInfoList();
            foreach (ExportInfo exportJobInfo in exportJobList)
            {
                dataSourceInfo.ExportJobList.Add((ExportInfo)exportJobInfo.Clone());
            }
            dataSourceInfo.FriendlyDatabaseList = new FriendlyDatabaseInfoList();
            foreach (FriendlyDatabaseInfo friendlyDatabaseInfo in friendlyDatabaseList)
            {
                dataSourceInfo.FriendlyDatabaseList.Add((FriendlyDatabaseInfo)friendlyDatabaseInfo.Clone());
            }
            dataSourceInfo.MethodList = new MethodInfoList();
            foreach (MethodInfo methodInfo in methodList)
            {
                dataSourceInfo.MethodList.Add((MethodInfo)methodInfo.Clone());
            }
            dataSourceInfo.OutputJobList = new OutputInfoList();
            foreach (OutputInfo outputJobInfo in outputJobList)
            {
                dataSourceInfo.OutputJobList.Add((OutputInfo)outputJobInfo.Clone());
            }
            // Cloning the texts keeps description edits on the copy, including any Id derived from
            // them, away from the original.
            dataSourceInfo.TextList = new LanguageTextCollection();
            foreach (LanguageText languageText in TextList)
            {
                dataSourceInfo.TextList.Add((LanguageText)languageText.Clone());
            }
            return dataSourceInfo;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// EventHandler-shaped entry point for passing on a change in a sub object.
        /// </summary>
        public void SubObjectChanged(object sender, EventArgs e)
        {
            OnObjectChanged();
        }


        /// <summary>
        /// Set the screen at the specified index
        /// </summary>
        /// <param name="list">List of screens</param>
        /// <param name="screenName">Name of screen to use</param>
        /// <param name="index">Index in the list</param>
        private void SetScreen(List<string> list, string screenName, int index)
        {
            // Pads with empty strings so index may lie past the end. Setting index 3 in a one-item
            // list adds two empty entries and then the name, giving four items.
            while (index > list.Count)
            {
                list.Add(string.Empty);
            }
            if (index >= list.Count)
            {
                list.Add(screenName);
                OnObjectChanged();
            }
            else
            {
                // Names that differ only in case count as equal, so such a change neither replaces
                // the stored name nor raises ObjectChanged.
                if (list[index].ToLower() != screenName.ToLower())
                {
                    list[index] = screenName;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Set the screen at the given position
        /// </summary>
        /// <param name="screenType">Type of screen, can be Search, List or Detail</param>
        /// <param name="screenName">The name of the screen</param>
        /// <param name="index">The index in the relevant list to store the screen at</param>
        public void SetScreen(ScreenType screenType, string screenName, int index)
        {
            // A screen type not listed here is ignored.
            switch (screenType)
            {
                case ScreenType.Detail:
                    SetScreen(detailScreenList, screenName, index);
                    break;
                case ScreenType.List:
                    SetScreen(listScreenList, screenName, index);
                    break;
                case ScreenType.Search:
                    SetScreen(searchScreenList, screenName, index);
                    break;
            }
        }

        /// <summary>
        /// Get the screen at the specified position in a screen list
        /// </summary>
        /// <param name="list">Screen list to search in</param>
        /// <param name="index">Index of required screen</param>
        /// <returns>Screen at the specified index</returns>
        private string GetScreen(List<string> list, int index)
        {
            // An index past the end reads as empty, matching SetScreen's padding. A negative index
            // still throws ArgumentOutOfRangeException.
            if (index >= list.Count)
            {
                return string.Empty;
            }
            return list[index];
        }

        /// <summary>
        /// Retrieve the screen at the given position
        /// </summary>
        /// <param name="screenType">Type of screen to get, can be Detail, List or Search</param>
        /// <param name="index">Position of the required screen</param>
        /// <returns>The contents of the requested screen value</returns>
        public string GetScreen(ScreenType screenType, int index)
        {
            switch (screenType)
            {
                case ScreenType.Detail:
                    return GetScreen(detailScreenList, index);
                case ScreenType.List:
                    return GetScreen(listScreenList, index);
                case ScreenType.Search:
                    return GetScreen(searchScreenList, index);
            }
            // Any other screen type also reads as empty.
            return string.Empty;
        }

        #endregion

        public override void Validate()
        {
        }

        
        public void RemovePrivateCloudInfoList()
        {
            for (int privateCloudInfoCount = privateCloudInfoList.Count - 1; privateCloudInfoCount >= 0; privateCloudInfoCount--)
            {
                PrivateCloudInfo privateCloudInfo = privateCloudInfoList[privateCloudInfoCount];
                privateCloudInfoList.Remove(privateCloudInfo);
                OnObjectChanged();
            }
        }

        public void AppendPrivateCloudInfo(PrivateCloudInfo privateCloudInfo)
        {
            privateCloudInfo.ObjectChanged = DataSourceInfo_ObjectChanged;
            privateCloudInfoList.Add(privateCloudInfo);
            OnObjectChanged();
        }

        // Passes changes of sub objects on, so the display can be updated
        private void DataSourceInfo_ObjectChanged(object sender)
        {
            OnObjectChanged();
        }
    }

    /// <summary>
    /// An export job that starts with the ExportFormat object type and an element count of 8.
    /// </summary>
    [Serializable, DataContract]
    public class ExportInfo : PelnemexJobInfo
    {
        /// <summary>
        /// ExportInfo constructor
        /// </summary>
        public ExportInfo()
        {
            objectType = ObjectType.ExportFormat;
            elementCount = 8;
        }

        public override void Validate()
        {
        }
    }

    /// <summary>
    /// The list of ExportInfo objects
    /// </summary>
    [Serializable]
    public class ExportInfoList : List<ExportInfo>
    {
        public ExportInfoList() { }
    }
}
