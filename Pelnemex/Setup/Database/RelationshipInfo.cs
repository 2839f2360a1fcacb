/*
 * Describes one relationship from a parent database to a foreign database and turns it into search
 * expressions that find the related records. CreateInverse copies the settings into a new Reverse
 * relationship through InitInverse. The public GetSearchExpression overloads pick the key tag and
 * pass it to the private overload, which builds a quoted equality condition. That condition can
 * then be narrowed by a database field condition from GetDatabaseFieldContent and by Filter. A
 * null result means no search should run.
 */
using System;
using System.Collections.Generic;

using Pelnemex.Setup.Application;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {
    public class RelationshipInfo {
        #region Constants
        const string priRefFormatString = "%%0%";
        #endregion Constants

        #region Constructors

        public RelationshipInfo() {
        }
        #endregion Constructors

        #region Properties
        public DatabaseRelationshipType RelationshipType { get; set; }
        public string ParentDatabase { get; set; }
        public string Id { get; set; } = System.Guid.NewGuid().ToString("d");
        public string DataFolder { get; set; } = string.Empty;
        public string ParentDataSet { get; set; } = string.Empty;
        public string ParentForeignKeyTag { get; set; } = string.Empty;
        public string ParentForeignReverseKeyTag { get; set; } = string.Empty;
        public string ParentForeignDatabaseTag { get; set; } = string.Empty;
        public string ForeignDatabase { get; set; } = string.Empty;
        public string ForeignDataSet { get; set; } = string.Empty;
        public string ForeignTag { get; set; } = "%0";
        public string Filter { get; set; } = string.Empty;
        public LanguageTextCollection TextList { get; set; } = new LanguageTextCollection();
        public LanguageTextCollection ReverseTextList { get; set; } = new LanguageTextCollection();
        public string Format { get; set; } = string.Empty;
        public bool FormatUsesLinkField { get; set; }
        public bool Enabled { get; set; } = true;
        public string ReverseScreen { get; set; }
        public bool ReverseRelationshipEnabled { get; set; } = true;
        public bool VisibleByDefault { get; set; }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Derived types can override this and call InitInverse on their own instance to get the
        /// same copied settings.
        /// </summary>
        public virtual RelationshipInfo CreateInverse() {
            var retVal = new RelationshipInfo();
            InitInverse(retVal);

            return retVal;
        }

        protected void InitInverse(RelationshipInfo info) {

            if (!string.IsNullOrEmpty(ParentDataSet)) {
                // The inverse id combines the parent names with this id, e.g. ParentDatabase "a",
                // ParentDataSet "b", Id "g" gives "a_b_g", or "a_g" when ParentDataSet is empty.
                info.Id = string.Format("{0}_{1}_{2}", ParentDatabase, ParentDataSet, Id);
            } else {
                info.Id = string.Format("{0}_{1}", ParentDatabase, Id);
            }

            info.RelationshipType = DatabaseRelationshipType.Reverse;

            info.DataFolder = DataFolder;
            info.ForeignDatabase = ForeignDatabase;
            info.ForeignTag = ForeignTag;
            info.Filter = Filter;

            info.ForeignDataSet = ForeignDataSet;
            info.ParentDatabase = ParentDatabase;
            info.ParentDataSet = ParentDataSet;
            info.ParentForeignDatabaseTag = ParentForeignDatabaseTag;
            info.ParentForeignKeyTag = ParentForeignKeyTag;
            info.ParentForeignReverseKeyTag = ParentForeignReverseKeyTag;
            // Format is cleared rather than copied. Enabled, ReverseRelationshipEnabled and
            // FormatUsesLinkField are not copied, so they keep their defaults on the new instance.
            info.Format = string.Empty;
            info.ReverseScreen = ReverseScreen;
            // The two text lists are swapped, so the forward label of one direction is the reverse
            // label of the other.
            info.TextList.AddRange(ReverseTextList);
            info.ReverseTextList.AddRange(TextList);
            info.VisibleByDefault = VisibleByDefault;
        }
        /// <summary>
        /// Get a search expression from the <see cref="RelationshipInfo"/>
        /// </summary>
        /// <returns>A search expression from the <see cref="RelationshipInfo"/>, or <c>null</c>.</returns>
        /// <remarks>returns null if no proper index exists, so no search will take place.</remarks>
        string GetSearchExpression(DatabaseInfo parentDatabase, DatabaseContext context, string keyTag, string keyValue) {
            // Only Reverse relationships produce an expression; every other type falls through to
            // null.
            if (RelationshipType == DatabaseRelationshipType.Reverse) {
                // Get the foreign key of the parent database
                var foreignReverseKeyTag = ParentForeignReverseKeyTag;

                // See if there is an index defined for that key in the parent database
                var fieldinfo = parentDatabase[foreignReverseKeyTag];
                // The index check always uses ParentForeignReverseKeyTag, whichever keyTag the
                // caller passed. A missing field or a field without indexes gives null.
                if ((fieldinfo != null) && (fieldinfo.IndexList.Count > 0)) {
                    // Backslashes are doubled before quotes are escaped, so a value O'Brien under
                    // tag lr becomes lr='O\'Brien'. A null keyValue yields lr=''.
                    string result = string.Format("{0}='{1}'", keyTag, keyValue?.Replace("\\", "\\\\").Replace("'", "\\'"));
                    if (!String.IsNullOrEmpty(ParentForeignDatabaseTag)) {
                        // If the database field defined in the source file and the one that is defined in the xml file
                        // match, or if they are empty, then allow the search to continue.
                        string databaseFieldContent = GetDatabaseFieldContent(context);
                        if (!String.IsNullOrEmpty(databaseFieldContent)) {
                            // E.g. content "books" under tag db turns the condition into (lr='x')
                            // AND (db='books').
                            result = string.Format("({0}) AND ({1}='{2}')", result, ParentForeignDatabaseTag,
                                                   databaseFieldContent);
                        }
                    }
                    if (!String.IsNullOrEmpty(Filter)) {
                        // Filter is wrapped last, so it applies to the whole earlier condition,
                        // e.g. ((lr='x') AND (db='books')) AND (f).
                        result = string.Format("({0}) AND ({1})", result, Filter);
                    }
                    return result;
                }
            }
            return null;
        }

        public string GetSearchExpression(DatabaseInfo parentDatabase, DatabaseContext context, long priref) {
            // A record number is matched against ParentForeignKeyTag, though the index check still
            // uses the reverse key tag.
            return GetSearchExpression(parentDatabase, context, ParentForeignKeyTag, priref.ToString());
        }

        public string GetSearchExpression(DatabaseInfo parentDatabase, DatabaseContext context, string keyValue) {
            // A string key is matched against the same tag that the index check uses.
            return GetSearchExpression(parentDatabase, context, ParentForeignReverseKeyTag, keyValue);
        }

        public virtual string GetDatabaseFieldContent(DatabaseContext context) {
            // By default the content is the base name of the database in the context, so only
            // records tagged with that name match.
            return context.DatabaseInfo.BaseName;
        }

        public virtual PelnemexPath GetDatabasePathFromFieldContent(
            string databaseFieldContent) {
            // The field content becomes the path, with its directory set to DataFolder.
            return new PelnemexPath(
                databaseFieldContent) { DirectoryPath = DataFolder };
        }
        #endregion Methods
    }
}
