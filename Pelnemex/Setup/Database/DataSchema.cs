using System.IO;
using System.Runtime.Serialization;

using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {
    /// <summary>
    /// Serializable DataSchema class.
    /// Holds the fields that are defined in the data schema.
    /// </summary>
    [DataContract]
    public class DataSchema: PelnemexObject, IDataSchema {
        #region Member Variables
        private FieldInfoCollection fieldList;

        [IgnoreDataMember]
        private DatabaseInfo getDatabaseInfo;
        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSchema"/> class.
        /// </summary>
        public DataSchema() {
            ElementCount = 0;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Get the list of fields that are defined in this DataSchema
        /// </summary>
        [DataMember]
        public IFieldInfoCollection FieldInfoCollection {
            get {
                // Created on first access, so callers never get null from this property.
                if (fieldList == null) {
                    fieldList = new FieldInfoCollection();
                }
                return fieldList;
            }
            private set{
                // A value that is not a FieldInfoCollection is stored as null, so the getter then
                // hands out a new, empty collection.
                fieldList = value as FieldInfoCollection;
            }
        }

        /// <summary>
        /// Get the <see cref="DatabaseInfo"/> object for the combined <see cref="FieldInfo"/> objects as defined in the
        /// FieldInfoCollection.
        /// </summary>
        public DatabaseInfo DatabaseInfo {
            get {
                // Built once, on first access. Fields added afterwards are not passed on until
                // Delete clears the cache.
                if (getDatabaseInfo == null) {
                    getDatabaseInfo = new DatabaseInfo();
                    foreach (var fieldinfo in FieldInfoCollection.Values) {
                        getDatabaseInfo.Add(fieldinfo);
                    }
                }
                return getDatabaseInfo;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        ///  Validate the objects properties.
        /// </summary>
        public override void Validate() {
        }

        /// <summary>
        /// Deserialize the <see cref="DataSchema"/> object from the database
        /// </summary>
        /// <param name="binaryReader"></param>
        /// <param name="characterSet"></param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet) {
        }

        /// <summary>
        /// Serialize the <see cref="DataSchema"/> object to the database
        /// </summary>
        /// <param name="binaryWriter"></param>
        /// <param name="characterSet"></param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet) {
            if (FieldInfoCollection != null) {
                // Writes only the field records, with no header of their own, in collection order.
                foreach (var fieldinfo in FieldInfoCollection.Values) {
                    fieldinfo.Writer(binaryWriter, characterSet);
                }
            }
        }

        /// <summary>
        /// Delete a field from the collection
        /// </summary>
        public void Delete(IFieldInfo fieldInfo) {
            FieldInfoCollection.Remove(fieldInfo);
            // Dropping the cached DatabaseInfo makes the next read of the DatabaseInfo property
            // build it again from the remaining fields.
            getDatabaseInfo = null;
        }
        #endregion Methods
    }
}
