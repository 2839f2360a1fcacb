using System;
using System.Collections.Generic;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;
using System.IO;
using Pelnemex.Constants;

namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// Summary description for Relationships.
    /// </summary>
    public class RelationshipsInfo : TopPelnemexObject
    {
        public override string Extension
        {
            get
            {
                return ".rel";
            }
        }

        /// <summary>
        /// Keyed by the FullPath of a PelnemexPath built from a data source's directory, database
        /// and dataset.
        /// </summary>
        public Dictionary<string, RelationshipInfoList> DataSourceRelations { get; set; } = new Dictionary<string, RelationshipInfoList>();

        public RelationshipsInfo(IIOAdapter adapter) : base(adapter)
        { }

        public RelationshipsInfo(string parameterFileName, IIOAdapter adapter) : base(adapter)
        {
            // The extension is added to the given name to form PhysicalPath, and only then is the
            // file read.
            PhysicalPath = AddExtension(parameterFileName, Extension);
            Reader();
        }

        #region Implementation of IPelnemexFileIO
        /// <summary>
        /// Deletes the parameter file.
        /// </summary>
        public override void Delete()
        {

        }

        /// <summary>
        /// Reads the parameter file.
        /// </summary>
        public override void Reader()
        {

        }

        /// <summary>
        /// Reads the parameter file.
        /// </summary>
        /// <param name="binaryReader">The stream to read.</param>
        /// <param name="characterSet">The character set to read.</param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {

        }

        /// <summary>
        /// Reloads the parameter file.
        /// </summary>
        public override void Reload()
        {

        }

        /// <summary> 
        /// Validates the parameter file. 
        /// </summary> 
        public override void Validate()
        { }

        /// <summary>
        /// Writes the parameter file.
        /// </summary>
        public override void Writer()
        {   }

        /// <summary>
        /// Writes the parameter file.
        /// </summary>
        /// <param name="binaryWriter">The stream to write.</param>
        /// <param name="characterSet">The character set to write.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the list for the data source, creating and registering an empty one on first
        /// use. loadLinkedFields only takes effect when the list is created; a later call with
        /// another value returns the existing list unchanged.
        /// </summary>
        public RelationshipInfoList GetRelationships(DataSourceInfo dataSourceInfo, bool loadLinkedFields)
        {
            RelationshipInfoList relationshipList;

            PelnemexPath pelnemexPath = new PelnemexPath(dataSourceInfo.Directory, dataSourceInfo.DatabaseName, dataSourceInfo.DatasetName);
            if (!DataSourceRelations.TryGetValue(pelnemexPath.FullPath, out relationshipList))
            {
                relationshipList = new RelationshipInfoList();
                relationshipList.ShowLinkedFields = loadLinkedFields;
                relationshipList.DatabasePath = pelnemexPath;
                DataSourceRelations.Add(relationshipList.DatabasePath.FullPath, relationshipList);
            }
            return relationshipList;
        }

        /// <summary>
        /// Adds the inverse of each normal relationship that has reverse enabled to the other
        /// lists. Nothing here checks for an existing inverse, so each call adds them again.
        /// </summary>
        public void AddReverseLinks()
        {
            // must also add reverse relationships; they only go to the other lists, as adding to the list being looped through gives an exception.
            foreach (RelationshipInfoList relationshipList in DataSourceRelations.Values)
            {
                List<RelationshipInfo> newRelationshipList = new List<RelationshipInfo>();

                // add reverse relationship if requested
                foreach (RelationshipInfo relationship in relationshipList)
                {
                    if (relationship.RelationshipType == DatabaseRelationshipType.Normal && relationship.ReverseRelationshipEnabled)
                    {
                        RelationshipInfo inverse = relationship.CreateInverse();
                        // With a parent foreign database tag, the target list is not looked up by
                        // path, and the inverse goes to every list except the current one.
                        if (!String.IsNullOrEmpty(relationship.ParentForeignDatabaseTag))
                        {
                            foreach (RelationshipInfoList relinfolist in DataSourceRelations.Values)
                            {
                                if (relinfolist != relationshipList)
                                {
                                    relinfolist.Add(inverse);
                                }
                            }
                        }
                        else
                        {
                            // The foreign dataset path is tried first, then the database path with
                            // an empty dataset. A database-level list therefore receives the
                            // inverse when no dataset-level list exists.
                            PelnemexPath dbPath = new PelnemexPath(relationship.DataFolder, relationship.ForeignDatabase, relationship.ForeignDataSet);
                            PelnemexPath dsPath = new PelnemexPath(relationship.DataFolder, relationship.ForeignDatabase, String.Empty);
                            if (DataSourceRelations.TryGetValue(dbPath.FullPath, out RelationshipInfoList refRelationshipList) || DataSourceRelations.TryGetValue(dsPath.FullPath, out refRelationshipList))
                            {
                                // Adding to the list being enumerated would make the enclosing
                                // foreach throw InvalidOperationException.
                                if (refRelationshipList != relationshipList)
                                {
                                    refRelationshipList.Add(inverse);
                                }
                            }
                        }
                    }
                }
                relationshipList.AddRange(newRelationshipList);
            }
        }
        #endregion
    }
}
