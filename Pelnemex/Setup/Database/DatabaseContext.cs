namespace Pelnemex.Setup.Database
{
    using Pelnemex.Constants;
    using Pelnemex.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Carries the automatic number assignment moment before and after a change; both values are
    /// fixed at construction.
    /// </summary>
    public class AutoNumberChangeEventArgs : EventArgs
    {
        public AutoNumberChangeEventArgs(AutomaticNumberAssignmentMomentType oldMoment, AutomaticNumberAssignmentMomentType newMoment)
        {
            OldMoment = oldMoment;
            NewMoment = newMoment;
        }

        public AutomaticNumberAssignmentMomentType OldMoment { get; private set; }

        public AutomaticNumberAssignmentMomentType NewMoment { get; private set; }
    }

    /// <summary>
    /// Keeps a context for database and dataset, allows transparent acces to both,
    /// in order of dataset -> database. The Dataset may be null, in which case only the database is searched.
    /// </summary>
    public class DatabaseContext
    {
        /// <summary>
        /// When false, tag lookups that miss exactly fall back to a case-insensitive scan of the
        /// collection.
        /// </summary>
        private readonly bool caseSensitive;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="databaseInfo">Database, cannot be null. Dataset fields will override database fields as they have highest prio.
        /// </param>
        /// <param name="dataSetInfo"> The dataset - may be null, in which case only the database is scanned for fields.</param>
        public DatabaseContext(DatabaseInfo databaseInfo, IDatasetInfo dataSetInfo, bool caseSensitive=true)
        {
            // databaseInfo is not checked here, but Path, Fields and every lookup dereference it,
            // so it must not be null.
            DatabaseInfo = databaseInfo;
            DatasetInfo = dataSetInfo;
            this.caseSensitive = caseSensitive;
        }

        /// <summary>
        /// Database, cannot be null. Dataset fields will override database fields as they have highest prio.
        /// </summary>
        public DatabaseInfo DatabaseInfo { get; private set; }

        /// <summary>
        /// The dataset - may be null, in which case only the database is scanned for fields.
        /// </summary>
        public IDatasetInfo DatasetInfo { get; private set; }

        /// <summary>
        /// The name of the dataset in the context or empty string if no dataset is defined.
        /// </summary>
        public string Dataset
        {
            get
            {
                if (DatasetInfo != null)
                    return DatasetInfo.Name;
                return string.Empty;
            }
        }

        /// <summary>
        /// The full name (path) of the dasebase in the context.
        /// </summary>
        public string Path
        {
            get
            {
                // A base name "books" with dataset "loans" gives "books>loans"; with no dataset,
                // or one with an empty name, the base name is returned alone.
                string path = DatabaseInfo.BaseName;
                string dataset = Dataset;
                if (!string.IsNullOrEmpty(dataset))
                    path += ">" + dataset;
                return path;
            }
        }

        /// <summary>
        /// Gets an enumeration of the dataset's fields merged with fields from database for those tags not already present in dataset.
        /// </summary>
        private IEnumerable<IFieldInfo> MergedDatasetFields
        {
            get
            {
                // Dataset fields come first, and database fields are added only for tags the
                // dataset lacks, so each tag appears once and the dataset wins. The sequence is
                // lazy and is re-evaluated on every enumeration.
                foreach (var field in DatasetInfo.FieldInfoCollection.Values)
                    yield return field;
                foreach (var field in DatabaseInfo.FieldInfoCollection.Values)
                    if (DatasetInfo.FieldInfoCollection[field.Tag] == null)
                        yield return field;
            }
        }

        /// <summary>
        /// Gets the fields on the data set's dataset level, including database level where there is no field with same tag at dataset level.
        /// </summary>
        public IEnumerable<IFieldInfo> Fields
        {
            get
            {
                // An empty dataset collection is treated like no dataset, so the merge and its
                // per-tag lookups are skipped.
                if (DatasetInfo != null && DatasetInfo.FieldInfoCollection.Count > 0)
                    return MergedDatasetFields;
                else
                    return DatabaseInfo.FieldInfoCollection.Values;
            }
        }

        /// <summary>
        /// Tries to find a priref field definition
        /// </summary>
        /// <param name="tagOrFieldName"></param>
        /// <returns></returns>
        private IFieldInfo PrirefFieldInfo(string tagOrFieldName)
        {
            IFieldInfo fieldInfo = null;
            // Matching is exact and ignores the caseSensitive setting. A new field object is
            // created on every call, so changes to it do not persist.
            if (tagOrFieldName == DatabaseInfo.PrirefFieldName || tagOrFieldName == DatabaseInfo.PrirefTagName)
            {
                fieldInfo = DatabaseInfo.CreateField(DatabaseInfo.PrirefTagName);
                // CreateField may return null, in which case null is returned without setting the
                // priref properties.
                if (fieldInfo != null)
                {
                    fieldInfo.Name = DatabaseInfo.PrirefFieldName;
                    fieldInfo.Type = FieldTypeEnum.Priref;
                    fieldInfo.Repeated = false;
                    fieldInfo.Length = 11;
                }

            }
            return fieldInfo;
        }

        private IFieldInfo GetFieldInfo(string tag, IFieldInfoCollection fieldInfoCollection)
        {
            IFieldInfo fieldInfo = fieldInfoCollection[tag];

            // The exact lookup always runs first. The invariant-culture, case-ignoring scan
            // returns the first match in collection order.
            if (fieldInfo == null && !caseSensitive)
            {
                foreach (IFieldInfo field in fieldInfoCollection.Values)
                {
                    if (field.Tag.Equals(tag, StringComparison.InvariantCultureIgnoreCase))
                    {
                        fieldInfo = field;
                        break;
                    }
                }
            }

            return fieldInfo;
        }

        /// <summary>
        /// Gets the first field in context with a matching tag by looking first in dataset, then in database unless tag is '{}' in which case
        /// it will ONLY look in the database - meaning we want a priref. So result may be null.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public IFieldInfo this[string tag]
        {
            get
            {
                return GetFieldInfo(tag);
            }
        }

        /// <summary>
        /// Gets the first field in context with a matching tag by looking first in dataset, then in database unless tag is '{}' in which case
        /// it will ONLY look in the database - meaning we want a priref. So result may be null.
        /// If tag doesn't match any field, however, the FindFieldByName will be attemptet if no such tag is known.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public IFieldInfo GetFieldInfo(string tag)
        {
            // The dataset is searched before the database, so a dataset field hides a database
            // field with the same tag. Only tags are matched here; names are handled by
            // FindFieldByTagOrName.
            if (DatasetInfo != null)
            {
                IFieldInfo fieldInfo = GetFieldInfo(tag, DatasetInfo.FieldInfoCollection);

                if (fieldInfo != null)
                    return fieldInfo;
            }
            return GetFieldInfo(tag, DatabaseInfo.FieldInfoCollection);
        }

        private IFieldInfo GetFieldByName(string fieldName, IFieldInfoCollection fieldInfoCollection)
        {
            IFieldInfo fieldInfo = null;
            // Surrounding whitespace is trimmed before the name lookup, so " title " finds
            // "title". A null or empty name skips the name lookup and goes straight to the priref
            // check.
            if (!string.IsNullOrEmpty(fieldName))
            {
                fieldName = fieldName.Trim();
                fieldInfo = fieldInfoCollection.GetByName(fieldName);
            }
            // If no named field exists, the priref name or tag still yields a synthesized priref
            // field.
            return fieldInfo ?? PrirefFieldInfo(fieldName);
        }

        /// <summary>
        /// Tries to find a field info in the specified collection.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="tagOrFieldName">Either a tag of 3 characters or a field name which must be a field on Dataset level of database level.</param>
        /// <returns>The Fieldinfo or null if no field matches.</returns>
        private IFieldInfo GetFieldFromCollection(IFieldInfoCollection collection, string tagOrFieldName)
        {
            // Check if collection is valid
            if (collection == null || collection.Count == 0)
                return null;

            IFieldInfo fieldInfo = GetFieldInfo(tagOrFieldName, collection);
            // An empty string stops after the tag lookup and never reaches the name or priref
            // checks.
            if (fieldInfo == null && tagOrFieldName != string.Empty)
            {
                fieldInfo = GetFieldByName(tagOrFieldName, collection);
                if (fieldInfo == null && !caseSensitive)
                {
                    foreach (IFieldInfo field in collection.Values)
                        if (field.Tag == tagOrFieldName || field.Name == tagOrFieldName)
                            return field;
                }
            }
            return fieldInfo;
        }

        /// <summary>
        /// Tries to find a field info in dataset or database, looking first in dataset.
        /// </summary>
        /// <param name="tagOrFieldName">Either a tag of 3 characters or a field name which must be a field in the database.</param>
        /// <returns>The Fieldinfo or null if no field matches.</returns>
        public IFieldInfo FindFieldByTagOrName(string tagOrFieldName)
        {
            // The dataset has precedence; the database is searched only when the dataset has no
            // match or is absent.
            if (DatasetInfo != null)
            {
                IFieldInfo fieldInfo = GetFieldFromCollection(DatasetInfo.FieldInfoCollection, tagOrFieldName);
                if (fieldInfo != null)
                    return fieldInfo;
            }

            return GetFieldFromCollection(DatabaseInfo.FieldInfoCollection, tagOrFieldName);
        }

        /// <summary>
        /// Gets the field with the given LinkRef if any.
        /// </summary>
        /// <param name="linkRefTag"></param>
        /// <returns></returns>
        public IFieldInfo GetfieldByLinkRef(string linkRefTag)
        {
            if (DatasetInfo != null)
            {
                // A link ref found in the dataset hides one with the same tag in the database.
                IFieldInfo fieldInfo = DatasetInfo.FieldInfoCollection.GetByLinkRef(linkRefTag);
                if (fieldInfo != null)
                    return fieldInfo;
            }

            return DatabaseInfo.FieldInfoCollection.GetByLinkRef(linkRefTag);
        }

        /// <summary>
        /// Indicates if the given priref is inside the dataset limits.
        /// </summary>
        /// <param name="priref"></param>
        /// <returns></returns>
        public bool IsPrirefInDataset(long priref)
        {
            // Without a dataset every priref is accepted. The lower limit is inclusive and the
            // upper limit exclusive: limits 1000 and 2000 accept 1000 through 1999.
            return DatasetInfo == null ||
                priref >= DatasetInfo.LowerLimit && priref < DatasetInfo.UpperLimit;
        }
    }
}
