using System.Collections;
using System.Collections.Generic;
using Pelnemex.Interfaces;
using Pelnemex.Exceptions;

namespace Pelnemex.Database
{
    /// <summary>
    /// Class representing a list with field information.
    /// </summary>
    public class RequestedFieldList : IRequestedFieldList
    {
        /// <summary>
        /// Specifies if merged fields will be filled.
        /// </summary>
        public bool DoMergeFields { get; set; }

        private readonly Dictionary<string, RequestedField> fieldList = new Dictionary<string, RequestedField>();

        private readonly Dictionary<string, Dictionary<string, RequestedField>> groupList =
            new Dictionary<string, Dictionary<string, RequestedField>>();

        private readonly Dictionary<string, RequestedField> tagList = new Dictionary<string, RequestedField>();
        private readonly Dictionary<string, RequestedField> linkRefTagList = new Dictionary<string, RequestedField>();
        private readonly Dictionary<string, RequestedField> richTagList = new Dictionary<string, RequestedField>();

        // ReSharper disable MemberCanBePrivate.Global
        /// <summary>
        /// Construct an emtpy request field list.
        /// </summary>
        public RequestedFieldList()
        {
            DoMergeFields = false;
        }
        // ReSharper restore MemberCanBePrivate.Global

        /// <summary>
        /// Contruct a request field list.
        /// </summary>
        /// <param name="databaseInfo">A database information object.</param>
        /// <param name="addAllFields">Specifies if all fields should be added to the list.</param>
        /// <remarks>Use AddField(string) to add extra field to the list.</remarks>
        public RequestedFieldList(IPelnemexDatabaseInfo databaseInfo, bool addAllFields = true)
        {
            DoMergeFields = false;
            if (databaseInfo == null)
            {
                throw new DatabaseInfoIsNullException();
            }

            DatabaseInfo = databaseInfo;

            // Add all fields...
            if (addAllFields)
            {
                // AddField("*") reads DatabaseInfo, so DatabaseInfo has to be assigned before this
                // call.
                AddField("*");
            }
        }

        /// <summary>
        /// Contruct a request field list.
        /// </summary>
        /// <param name="databaseInfo">A database information object.</param>
        /// <param name="fieldList">A list with fieldnames to be added to the output list.</param>
        public RequestedFieldList(IPelnemexDatabaseInfo databaseInfo, IEnumerable<string> fieldList)
        {
            DoMergeFields = false;
            if (databaseInfo == null)
            {
                throw new DatabaseInfoIsNullException();
            }

            DatabaseInfo = databaseInfo;

            foreach (var name in fieldList)
            {
                // Null or empty names are skipped. Any other name goes through AddField, which
                // trims it and drops it if it resolves to no tag.
                if (!string.IsNullOrEmpty(name)) AddField(name);
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            // Both enumerators walk fieldList only, so each name is visited once, and the tag,
            // group, link-ref and rich-text maps are not walked.
            return fieldList.Values.GetEnumerator();
        }

        /// <summary>
        /// Get an enumerator for this list.
        /// </summary>
        /// <returns>An enumerator for this list.</returns>
        public IEnumerator<IRequestedField> GetEnumerator()
        {
            return fieldList.Values.GetEnumerator();
        }

        /// <summary>
        /// Add a field to the list.
        /// </summary>
        /// <param name="fieldName">The field name to add to the list.</param>
        public void AddField(string fieldName)
        {
            // Trimming first means " * " is also read as the all-fields request, and names that
            // differ only by outer spaces share one entry.
            fieldName = fieldName.Trim();
            if (fieldName == "*")
            {
                foreach (var fieldInfoObject in DatabaseInfo.FieldInfoCollection.Values)
                {
                    // With "*", a field with an empty InvariantName is added by its Tag, and any
                    // other field by its Name.
                    var name = string.IsNullOrEmpty(fieldInfoObject.InvariantName) ? fieldInfoObject.Tag : fieldInfoObject.Name;
                    AddField(name, DatabaseInfo);
                }
                return;
            }
            AddField(fieldName, DatabaseInfo);
        }

        private void AddField(string fieldName, IPelnemexDatabaseInfo databaseInfo)
        {
            // fieldList is keyed by the requested name, so a repeated name does nothing. This
            // check also ends the recursion below once the merge partner is already in the list.
            if (fieldList.ContainsKey(fieldName)) return;

            var field = new RequestedField(databaseInfo, fieldName);
            // A name that resolves to a blank tag is dropped silently instead of raising an error.
            if (string.IsNullOrWhiteSpace(field.FieldInformation.Tag)) return;
            // A second name that resolves to a tag already held is skipped, so each tag is held by
            // one entry.
            if (tagList.ContainsKey(field.FieldInformation.Tag)) return;
            AddRequestedField(field);

            // For a merged field, its partner from FindMergeTag is added too. This happens only
            // when the partner has a link-ref tag and its name differs from the name just added.
            if (!field.FieldInformation.IsMergedField) return;

            var fieldInfo = databaseInfo.FindMergeTag(field.FieldInformation.Tag);
            if (fieldInfo == null || fieldInfo.Name == fieldName) return;
            if (string.IsNullOrWhiteSpace(fieldInfo.LinkRefTag)) return;
            AddField(fieldInfo.Name, databaseInfo);
        }

        private void AddToLinkRefTagList(string linkRefTag, RequestedField requestedField)
        {
            if (string.IsNullOrWhiteSpace(linkRefTag)) return;

            // A later field with the same link-ref tag replaces the earlier one.
            linkRefTagList[linkRefTag] = requestedField;
        }

        private void AddToGroupList(string fieldName, RequestedField requestedField)
        {
            var groupName = requestedField.FieldInformation.GroupName;
            if (string.IsNullOrWhiteSpace(groupName)) return;

            Dictionary<string, RequestedField> list;
            if (groupList.TryGetValue(groupName, out list))
            {
                // Within a group, the first field added under a name is kept and later ones are
                // ignored. In contrast, AddRequestedField overwrites the entries in fieldList and
                // tagList.
                if (list.ContainsKey(fieldName)) return;

                list[fieldName] = requestedField;
                return;
            }

            // A group's dictionary is created when its first field is added, so a group never
            // exists empty.
            list = new Dictionary<string, RequestedField> { {fieldName, requestedField}};
            groupList[groupName] = list;
        }

        private void AddToRichFieldList(string richFieldName, RequestedField requestedField)
        {
            if (string.IsNullOrWhiteSpace(richFieldName)) return;

            // This map is keyed by field name, not by tag, and a later field with the same name
            // replaces the earlier one.
            richTagList[richFieldName] = requestedField;
        }

        /// <summary>
        /// Get group.
        /// </summary>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>The list.</returns>
        // ReSharper disable once UnusedMember.Global
        public IEnumerable<IRequestedField> GetGroup(string groupName)
        {
            Dictionary<string, RequestedField> list;
            // An unknown group returns null, not an empty sequence. A known group returns the
            // group's live Values collection.
            return groupList.TryGetValue(groupName, out list) ? list.Values : null;
        }

        /// <summary>
        /// Number of fields in list.
        /// </summary>
        public int Count { get { return fieldList.Count; } }

        /// <summary>
        /// Informational text.
        /// </summary>
        /// <returns>Human-readable text.</returns>
        public override string ToString()
        {
            return $"{DatabaseInfo.BaseName}, Count={Count}";
        }

        /// <summary>
        /// Check if a named field is contained inside this list.
        /// </summary>
        /// <param name="fieldName">Name of field.</param>
        /// <returns>True if field is contained inside the list,otherwise false.</returns>
        // ReSharper disable once UnusedMember.Global
        public bool Contains(string fieldName)
        {
            return fieldList.ContainsKey(fieldName);
        }

        /// <summary>
        /// True if this list contains at least one rich textfield.
        /// </summary>
        public bool HasRichTextFields { get { return richTagList != null && richTagList.Keys.Count > 0; } }

        /// <summary>
        /// A reference to a database information object for the given database.
        /// </summary>
        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        /// <summary>
        /// Filter List.
        /// </summary>
        /// <param name="filterList">A list with fieldnames. If null no filtering will be performed.
        /// </param>
        /// <returns>A new requested field list.</returns>
        public IRequestedFieldList Filter(IEnumerable<string> filterList)
        {
            if (filterList == null) return this;
            // The parameterless constructor adds no fields, and DoMergeFields starts false here
            // whatever this list has. The filtered list holds the same RequestedField instances as
            // this one.
            var filteredList = new RequestedFieldList { DatabaseInfo = DatabaseInfo };
            // Entries are looked up in fieldList, which is keyed by field name. Unknown names are
            // skipped, and a null filter returns this same list, not a copy.
            foreach (var tag in filterList)
            {
                RequestedField field;
                if (fieldList.TryGetValue(tag, out field)) filteredList.AddRequestedField(field);
            }
            return filteredList;
        }

        /// <summary>
        /// Add a field to the list.
        /// </summary>
        /// <param name="requestedField">The field to be added.</param>
        /// <remarks>This function will overwrite an existing name with the same value.</remarks>
        public void AddRequestedField(RequestedField requestedField)
        {
            var fieldInformation = requestedField.FieldInformation;
            var fieldName = requestedField.Name;

            // All maps are written without checks. A field whose tag is already held under another
            // name replaces the tag entry, while both names stay in fieldList.
            fieldList[fieldName] = requestedField;
            tagList[fieldInformation.Tag] = requestedField;
            // A field can be found with GetFieldByLinkRef only if it is linked and has a non-blank
            // link-ref tag.
            if (fieldInformation.IsLinked) AddToLinkRefTagList(fieldInformation.LinkRefTag, requestedField);
            if (requestedField.IsRichText) AddToRichFieldList(requestedField.Name, requestedField);
            AddToGroupList(fieldName, requestedField);
        }

        /// <summary>
        /// Check if a field should be returned from a given result.
        /// </summary>
        /// <param name="fieldInfo">A field information object.</param>
        /// <returns>True if the field is found in the returned fields.</returns>
        public bool ReturnField(IFieldInfo fieldInfo)
        {
            return fieldList.ContainsKey(fieldInfo.Name);
        }

        internal RequestedField GetField(IFieldInfo fieldInfo)
        {
            RequestedField field;
            return fieldList.TryGetValue(fieldInfo.InvariantName, out field) ? field : null;
        }

        internal RequestedField GetFieldByLinkRef(string tag)
        {
            RequestedField field;
            return linkRefTagList.TryGetValue(tag, out field) ? field : null;
        }

        internal RequestedField GetFieldByTag(string tag)
        {
            RequestedField field;
            return tagList.TryGetValue(tag, out field) ? field : null;
        }

        /// <summary>
        /// Find requested field by its name.
        /// </summary>
        /// <param name="fieldName">The name of the field to find.</param>
        /// <returns>If found the field information object, else null.</returns>
        public IRequestedField GetFieldByName(string fieldName)
        {
            RequestedField field;
            return fieldList.TryGetValue(fieldName, out field) ? field : null;
        }

        internal RequestedField GetRichTextField(string fieldname)
        {
            RequestedField field;
            return richTagList.TryGetValue(fieldname, out field) ? field : null;
        }
        /// <summary>
        /// Check if a given field tag is the source in a mergefield relation.
        /// </summary>
        /// <param name="tag">Tag of field to check.</param>
        /// <returns>The dest tag if found else null.</returns>
        public IRequestedField GetByMergeField(string tag)
        {
            // This always returns null while DoMergeFields is false, which every constructor sets.
            if (!DoMergeFields) return null;
            foreach (var field in DatabaseInfo.FieldInfoCollection.Values)
            {
                if (!field.IsLinked) continue;
                if (field.MergeTagList.Count <= 0) continue;
                foreach (var mergeTag in field.MergeTagList)
                {
                    // The first merge tag whose source matches decides the result. If its
                    // destination is neither a name nor a link-ref in this list, null is returned
                    // without checking other fields.
                    if (mergeTag.Source != tag) continue;
                    var dest = GetFieldByName(mergeTag.Destination);
                    if (dest == null)
                    {
                        dest = GetFieldByLinkRef(mergeTag.Destination);
                    }
                    if (dest == null) return null;

                    var returnField = GetFieldByTag(field.Tag);
                    // The linked field is added when it is missing, so this lookup can change the
                    // list and Count.
                    if (returnField == null) AddRequestedField(returnField = new RequestedField(DatabaseInfo, field.Name));
                    return returnField;
                }
            }
            return null;
        }
    }
}
