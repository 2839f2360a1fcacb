using System;
using System.IO;
using Pelnemex.Setup.Database;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using System.Runtime.Serialization;

namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// Summary description for TaskInfo.
    /// </summary>
    [DataContract]
    public class TaskInfo : PelnemexObject, ITaskInfo
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of TaskInfo using default parameters.
        /// </summary>
        public TaskInfo() : 
                base() 
        {
            // The record has three positional string fields: screen name, script name and id.
            TextIndex = (int)TaskPropertyChapter.Caption;
            // AddField adds to the schema without a null check, so a new task starts with an empty
            // one.
            schema = new DataSchema();
            ElementCount = 3;
        }
        #endregion

        #region Parameters
        private string screenName;
        /// <summary>
        /// Gets or sets the name of the screen.
        /// </summary>
        [DataMember]
        public string ScreenName
        {
            get
            {
                return screenName;
            }
            set
            {
                if (value != screenName)
                {
                    screenName = value;
                    // Only raised, so the fields counted after this one are still written.
                    ElementCount = Math.Max(ElementCount, 1);
                    ObjectChanged?.Invoke(this);
                }
            }
        }

        private string scriptName;
        /// <summary>
        /// Gets or sets the name of the script.
        /// </summary>
        [DataMember]
        public string ScriptName
        {
            get
            {
                return scriptName;
            }
            set
            {
                if (value != scriptName)
                {
                    scriptName = value;
                    // The script name is field 2, so the screen name in field 1 is written in
                    // front of it.
                    ElementCount = Math.Max(ElementCount, 2);
                    ObjectChanged?.Invoke(this);
                }
            }
        }

        private string id;
        /// <summary>
        /// Gets or sets the id of the task.
        /// </summary>
        [DataMember]
        public override string Id
        {
            get
            {
                // The id is derived from the first text with its spaces removed, e.g. "Add record"
                // gives "Addrecord". While a text exists, every get overwrites a value that was
                // set through the setter.
                if (TextList.Count > 0)
                {
                    id = TextList[0].Text.Replace(" ", "");
                }
                // With no text, or a text of only spaces, a new GUID is stored. Later gets return
                // that same value until a text appears.
                if(String.IsNullOrEmpty(id))
                {
                    id = $"{Guid.NewGuid()}";
                }
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    // The id is field 3, so all three fields are written.
                    elementCount = Math.Max(elementCount, 3);
                    ObjectChanged?.Invoke(this);
                }
            }
        }

        private IDataSchema schema;
        /// <summary>
        /// Gets or sets the collection of definitions for this part.
        /// </summary>
        [DataMember]
        public IDataSchema Schema
        {
            get
            {
                return schema;
            }
            set
            {
                schema = value;
            }
        }
        #endregion

        #region Methods
        #region Implementation of ICloneable
        /// <summary>
        /// Gets a shallow (MemberwiseClone) copy of the TaskInfo.
        /// </summary>
        /// <returns>A shallow copy of the TaskInfo.</returns> 
        public object Clone()
        {
            // The schema and the lists are shared with the original.
            return (TaskInfo)MemberwiseClone();
        }
        #endregion

        #region Implementation of IPelnemexFileIO
        /// <summary>
        /// Reads the parameter file.
        /// </summary>
        /// <param name="binaryReader">The stream to read.</param>
        /// <param name="characterSet">The character set to read.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // Fields are read in the same fixed order Writer uses: screen name, script name, id.
            if (elementCount > 0) screenName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 1) scriptName = PelnemexFileIO.StringReader(binaryReader, characterSet);
            if (elementCount > 2) id = PelnemexFileIO.StringReader(binaryReader, characterSet);
        }
        /// <summary> 
        /// Validates the parameter file. 
        /// </summary> 
        public override void Validate()
        { }
        /// <summary>
        /// Writes the parameter file.
        /// </summary>
        /// <param name="binaryWriter">The stream to write.</param>
        /// <param name="characterSet">The character set to write.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // delete if not used
            if (String.IsNullOrEmpty(Id))
            {
                elementCount = Math.Min(elementCount, 2);
                if (String.IsNullOrEmpty(scriptName))
                {
                    elementCount = Math.Min(elementCount, 1);
                    if (String.IsNullOrEmpty(screenName))
                    {
                        elementCount = Math.Min(elementCount, 0);
                    }
                }
            }

            // Write out custom proerties.
            binaryWriter.Write((Int16)ObjectType.TaskInfo);
            // The Id check above runs the getter, which fills id from the first text or a GUID.
            // The id written below is that value.
            binaryWriter.Write((Int16)elementCount);
            if (elementCount > 0) PelnemexFileIO.StringWriter(binaryWriter, characterSet, screenName);
            if (elementCount > 1) PelnemexFileIO.StringWriter(binaryWriter, characterSet, scriptName);
            if (elementCount > 2) PelnemexFileIO.StringWriter(binaryWriter, characterSet, id);

            // Write out all the language text elements
            for (int i = 0; i < pelnemexObjectTextList.Count; i++)
            {
                binaryWriter.Write((Int16)ObjectType.TaskInfoText);
                binaryWriter.Write((Int16)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].ToString());
            }

            // Write out all the AccessInfo element
            foreach (AccessInfo accessInfo1 in AccessList)
            {
                // This retags the shared AccessInfo objects in AccessList itself, not copies of
                // them.
                accessInfo1.ObjectType = ObjectType.TaskInfoRole;
                accessInfo1.Writer(binaryWriter, characterSet);
            }
            // The schema is written last, after the access entries, and only when it is not null;
            // the Schema setter accepts null.
            if (schema != null) schema.Writer(binaryWriter, characterSet);
        }

        /// <summary>
        /// Creates a field, adds it to the schema and raises ObjectChanged. The overload taking a
        /// FieldInfo adds one without raising the event.
        /// </summary>
        public IFieldInfo AddField()
        {
            FieldInfo fieldInfo = new FieldInfo();
            schema.FieldInfoCollection.Add(fieldInfo);
            ObjectChanged?.Invoke(this);
            return fieldInfo;
        }

        public void AddField(FieldInfo fieldInfo)
        {
            schema.FieldInfoCollection.Add(fieldInfo);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Summary description for TaskInfoCollection.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(TaskInfo))]
    public class TaskInfoCollection : System.Collections.Generic.List<ITaskInfo>, ITaskInfoCollection
    { }
}
