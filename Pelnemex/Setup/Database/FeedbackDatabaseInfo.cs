/*
 * Holds the path and format string of a linked feedback database and saves them as a binary record
 * in which elementCount says how many of the two fields are present. The setters fire
 * ObjectChanged only when the value actually changes, and they also raise elementCount so that
 * Writer will include the field. Writer puts out the short 18, then the count, then the fields in
 * order. Reader reads back as many fields as elementCount allows. The DatabaseInfo property opens
 * the feedback database lazily through the owning DatabaseInfo, and Clone drops those references.
 */
#region

using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

#endregion

namespace Pelnemex.Setup.Database {
    [DataContract]
    [Serializable]
    public class FeedbackDatabaseInfo: PelnemexObject, IFeedBackDatabaseInfo {
        /// <summary>
        /// Cached result of the DatabaseInfo property; it stays null until the first read and is
        /// cleared again in a clone.
        /// </summary>
        private IPelnemexDatabaseInfo feedBackdatabaseInfo;
        private readonly IIOAdapter ioAdapter;
        private DatabaseInfo databaseInfo;

        public FeedbackDatabaseInfo(DatabaseInfo databaseInfo, IIOAdapter ioAdapter) {
            this.databaseInfo = databaseInfo;
            this.ioAdapter = ioAdapter;
        }

        #region Persistent Properties

        private string database = string.Empty;

        [DataMember]
        public string Database {
            get {
                return database;
            }
            set {
                if (database != value) {
                    database = value;
                    // Math.Max only ever raises the count, so changing Database never drops
                    // FormatString from a record that already holds it; a count of 2 stays 2.
                    elementCount = Math.Max(elementCount, 1);
                    OnObjectChanged();
                }
            }
        }

        private string formatString = string.Empty;

        [DataMember]
        public string FormatString {
            get {
                return formatString;
            }
            set {
                if (value != formatString) {
                    formatString = value;
                    // A count of 2 also covers Database, so Writer writes Database first even if
                    // it is still empty.
                    elementCount = Math.Max(elementCount, 2);
                    OnObjectChanged();
                }
            }
        }

        #endregion

        private void OnObjectChanged() {
            if (ObjectChanged != null) {
                ObjectChanged(this);
            }
        }

        /// <summary>
        /// Reads the fields in the same order Writer writes them; elementCount must already hold
        /// the stored count, because this method does not read the two leading shorts.
        /// </summary>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet) {
            if (elementCount > 0) {
                database = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }

            if (elementCount > 1) {
                formatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
            }
        }

        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet) {
            // Both header values are written as 16-bit shorts ahead of the strings.
            binaryWriter.Write((short) 18);
            binaryWriter.Write((short) elementCount);

            if (elementCount > 0) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, database);
            }

            if (elementCount > 1) {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, formatString);
            }
        }

        public string Folder {
            get {
                return new PelnemexPath(database).DirectoryPath;
            }
        }

        public string DatabaseName {
            get {
                return new PelnemexPath(database).BaseName;
            }
        }

        public override void Validate() {}

        /// <summary>
        ///     Reference to the DatabaseInfo object for the feedback database.
        /// </summary>
        public IPelnemexDatabaseInfo DatabaseInfo {
            get {
                if (feedBackdatabaseInfo == null) {
                    // Resolves the stored name against the owning DatabaseInfo, so the first read
                    // needs the constructor's databaseInfo to be non-null; later reads return the
                    // cached object.
                    var path = databaseInfo.LinkedDatabasePath(database);
                    feedBackdatabaseInfo = Pelnemex.Setup.Database.DatabaseInfo.CreateDatabaseInfo(path, ioAdapter, true);
                }
                return feedBackdatabaseInfo;
            }
        }

        /// <summary>
        ///     Returns a copy of this object without its database references
        /// </summary>
        /// <returns>A copy of this object</returns>
        public object Clone() {
            var info = (FeedbackDatabaseInfo)MemberwiseClone();
            // Clearing these fields means the copy shares no database objects with the original.
            info.databaseInfo = null;
            info.feedBackdatabaseInfo = null;
            info.ResetHandlers();
            return info;
        }
    }
}
