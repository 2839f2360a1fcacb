using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {

    /// <summary>
    /// Dataset metadata class
    /// </summary>
    [Serializable]
    [DataContract]
    public class DatasetInfo : PelnemexObject, IDatasetInfo, ICloneable, IComparable {
        #region Methods
        /// <summary>
        /// Compares the object with another object to see if they are the same
        /// </summary>
        /// <param name="compareObject">The object to compare up with</param>
        /// <returns>=0, if the two objects are the same</returns>
        public int CompareTo(object compareObject) {
            // Null or an object of any other type sorts before this dataset.
            var datasetInfo = compareObject as DatasetInfo;
            if (datasetInfo == null) {
                return 1;
            }

            // Compare name;  if names are the same, compare ranges.
            int retVal = String.Compare(name, datasetInfo.name);
            // Orders by name, then lower limit, then upper limit. The assignment inside the
            // condition carries the lower-limit difference out when it is non-zero. Example: "A"
            // (1-10) against "A" (1-20) gives 1-1 = 0, then 10-20 = -10. For non-negative limits
            // the subtraction cannot overflow.
            if (retVal == 0 && (retVal = lowerLimit - datasetInfo.lowerLimit) == 0) {
                retVal = upperLimit - datasetInfo.upperLimit;
            }

            return retVal;
        }
        #endregion Methods

        #region Member Variables
        private int lowerLimit;
        private int upperLimit;
        private IFieldInfoCollection fieldList;
        private IEnumerable<IFieldInfo> fieldsWithDefaultValues;

        private string name = string.Empty;
        #endregion Member Variables

        #region Methods

        /// <summary>
        /// Adds a copy of the field to this dataset, unless a field with the same tag is already included.
        /// </summary>
        /// <param name="fieldinfo">Field Information instance</param>
        public void IncludeField(IFieldInfo fieldinfo) {
            if (!FieldInfoCollection.Contains(fieldinfo.Tag)) {
                // The dataset keeps its own copy, wired to this dataset's change notification. A
                // field whose tag is already present is ignored, not replaced.
                var fieldInfo = (FieldInfo)fieldinfo.Clone();
                if (fieldInfo != null) {
                    fieldInfo.DatabaseInfo = fieldinfo.DatabaseInfo;
                    fieldInfo.ObjectChanged = OnObjectChanged;
                    FieldInfoCollection.Add(fieldInfo);
                }
            }
        }
        #endregion Methods
        #region Properties

        [DataMember]
        public List<string> RecordTypes { get; private set; } = new List<string>();

        /// <summary>
        /// Gets or sets the name of the dataset.
        /// </summary>
        [DataMember]
        public string Name {
            get {
                return name;
            }
            set {
                if (name != value) {
                    name = value;
                    // Raising the count makes Writer include the name. Setters only raise it,
                    // never lower it: LowerLimit raises it to 2 and UpperLimit to 3.
                    elementCount = Math.Max(elementCount, 1);
                    OnObjectChanged();
                }
            }
        }

        void OnObjectChanged() {
            if (ObjectChanged != null) {
                ObjectChanged(this);
            }
        }

        public override string GetDescription(LanguageType language) {
            return name;
        }
        /// <summary>
        /// Gets or sets the lower value.
        /// </summary>
        /// <remarks>
        /// Negative values are ignored
        /// </remarks>
        [DataMember]
        public Int32 LowerLimit {
            get {
                return lowerLimit;
            }
            set {
                // A negative value is dropped without notice and the old value stays.
                if (value >= 0 && lowerLimit != value) {
                    lowerLimit = value;
                    elementCount = Math.Max(elementCount, 2);
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the upper value.
        /// </summary>
        /// <remarks>
        /// Negative values are ignored
        /// </remarks>
        [DataMember]
        public Int32 UpperLimit {
            get {
                return upperLimit;
            }
            set {
                if (value >= 0 && upperLimit != value) {
                    upperLimit = value;
                    elementCount = Math.Max(elementCount, 3);
                    OnObjectChanged();
                }
            }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Read all values from file based on <see cref="PelnemexObject.ElementCount"/>.
        /// </summary>
        /// <param name="binaryReader">Binary Reader instance</param>
        /// <param name="characterSet">The character set of the metadataset</param>
        public override void Reader(System.IO.BinaryReader binaryReader, CharacterSet characterSet) {
            // Elements are read in the order Writer emits them: name, lower limit, upper limit. An
            // element beyond the count leaves its field unchanged.
            if (elementCount > 0) {
                name = StringReader(binaryReader, characterSet);
            }

            if (elementCount > 1) {
                lowerLimit = binaryReader.ReadInt32();
            }

            if (elementCount > 2) {
                upperLimit = binaryReader.ReadInt32();
            }
        }
        /// <summary>
        /// Write all values to file based on <see cref="PelnemexObject.ElementCount"/>.
        /// </summary>
        /// <param name="binaryWriter">Binary Writer instance</param>
        /// <param name="characterSet">The character set of the metadataset</param>
        public override void Writer(System.IO.BinaryWriter binaryWriter, CharacterSet characterSet) {
            //Always write the accessInfo
            if (AccessList.Count == 0) {
                // Counts above 3 are kept only while access entries exist. With none, the dataset
                // record holds at most the name and both limits.
                elementCount = Math.Min(elementCount, 3);
            }

            if (elementCount > 0) {
                binaryWriter.Write((short)ObjectType.Dataset);
                binaryWriter.Write((short)elementCount);
                StringWriter(binaryWriter, characterSet, name);
            }

            if (elementCount > 1) {
                binaryWriter.Write(lowerLimit);
            }

            if (elementCount > 2) {
                binaryWriter.Write(upperLimit);
            }

            // Access entries and then fields follow the dataset record as separate records, so the
            // order here is the order in which a reader meets them.
            foreach (AccessInfo accessInfo in AccessList) {
                accessInfo.ObjectType = ObjectType.DatasetRole;
                accessInfo.Writer(binaryWriter, characterSet);
            }

            foreach (FieldInfo fieldInfo in FieldInfoCollection.Values) {
                fieldInfo.Writer(binaryWriter, characterSet);
            }
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>The cloned <see cref="DatasetInfo"/></returns>
        public object Clone() {
            var datasetInfo = (DatasetInfo)MemberwiseClone();
            // MemberwiseClone shares references, so record types and access entries are copied to
            // keep edits on the clone from reaching the original.
            datasetInfo.RecordTypes = new List<string>(RecordTypes);

            datasetInfo.AccessList = new AccessInfoList();
            foreach (AccessInfo accessInfo in AccessList) {
                datasetInfo.AccessList.Add((AccessInfo)accessInfo.Clone());
            }

            // The copy starts with no fields. Both caches are dropped, so its collection is built
            // empty on first access rather than shared with the original.
            datasetInfo.fieldList = null;
            datasetInfo.fieldsWithDefaultValues = null;
            datasetInfo.ResetHandlers();

            return datasetInfo;
        }

        /// <summary>
        /// See the ToString of the base class.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return name + " (" + lowerLimit + "-" + upperLimit + ")";
        }

        /// <summary>
        /// Validate the dataset object
        /// </summary>
        public override void Validate() {
        }

        /// <summary>
        /// Delete a field from the dataset
        /// </summary>
        /// <param name="fieldInfo">The field to delete</param>
        public void Delete(FieldInfo fieldInfo) {
            FieldInfoCollection.Remove(fieldInfo);
            OnObjectChanged(fieldInfo.DatabaseInfo);
        }

        /// <summary>
        /// Whether the record number lies within the limits of this dataset
        /// </summary>
        /// <param name="priref">The record number</param>
        /// <returns>True if the record number is within the limits</returns>
        public bool Match(long priref) {
            // Both limits are inclusive: with 100-199, 199 matches and 200 does not.
            return priref >= LowerLimit && priref <= UpperLimit;
        }

        /// <summary>
        /// Gets the list of fields
        /// </summary>
        [DataMember]
        public IFieldInfoCollection FieldInfoCollection {
            get {
                if (fieldList == null) {
                    // Created on first access with the name current at that moment, so a later
                    // rename does not reach an existing collection.
                    fieldList = new FieldInfoCollection(name);
                    fieldList.CollectionChanged += (s, e) => {
                        // When a field has changed, we're echoing the same
                        OnObjectChanged();
                    };
                }
                return fieldList;
            }
        }

        /// <summary>
        /// Gets a list of Fields that have a defaultvalue defined
        /// </summary>
        public IEnumerable<IFieldInfo> FieldsWithDefaultValues {
            get {
                if (fieldsWithDefaultValues == null) {
                    // Computed once and cached. Fields added or removed later are not reflected
                    // here.
                    fieldsWithDefaultValues = FieldInfoCollection.GetDefaultValueFields();
                }

                return fieldsWithDefaultValues;
            }
        }
        #endregion Properties
    }
}
