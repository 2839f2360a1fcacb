/*
 * Represents one sort key: a field, a sort direction and an optional language, which round-trips
 * through a JSON object with "field", "sequence" and "language" properties. The field name can be
 * set directly or is taken from the attached field info. Domain, link and priref checks all read
 * that field info. Domain and link lookups return null or false when no field info is attached or
 * the field is not linked.
 */
using System;
using Newtonsoft.Json.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Query
{
    public class SortField: ISortField
    {
        private string fieldName;
        private const string FieldJName = "field";
        private const string SequenceJName = "sequence";
        private const string LanguageJName = "language";

        /// <summary>
        /// Reading this while it is unset copies FieldInfo's Name into the backing field. If
        /// FieldInfo is also null, the result stays null and the lookup is tried again on the next
        /// read.
        /// </summary>
        public string FieldName 
        {
            get
            {
                if (fieldName == null)
                {
                    fieldName = FieldInfo?.Name;
                }
                return fieldName;
            }
            set
            {
                fieldName = value;
            }
        }

        public IFieldInfo FieldInfo { get; set; }

        public IIndexInfo IndexInfo { get; set; }

        public SortSequence SortSequence { get; set; }

        public IndexType SortType { get; set; }

        public string Language { get; set; }

        public string SortTable { get; set; }

        public string Domain 
        { 
            get 
            {
                return FieldInfo != null ? (FieldInfo.IsLinked ? FieldInfo.LinkDomainName : null) : null; 
            }
        }

        public override string ToString()
        {
            // The language appears in brackets only when it is not blank. It is followed by a
            // space and the sequence's enum name, so field "title" with language "en" gives
            // "title[en] " plus the sequence.
            return FieldName + (string.IsNullOrWhiteSpace(Language) ? string.Empty : "[" + Language + "]") + ' ' + SortSequence;
        }

        public JToken ToJSon()
        {
            JObject jSort = new JObject();
            jSort[FieldJName] = FieldName;
            jSort[SequenceJName] = this.SortSequence.ToString();
            jSort[LanguageJName] = this.Language;
            return jSort;
        }

        internal static ISortField FromJSon(JObject sortFieldObject)
        {
            SortField sortField;

            sortField = new SortField();
            sortField.FieldName = (string)sortFieldObject[FieldJName];
            // Enum.Parse is case-sensitive and throws when "sequence" is missing or is not a
            // member name of SortSequence.
            sortField.SortSequence = (SortSequence)Enum.Parse(typeof(SortSequence), (string)sortFieldObject[SequenceJName]);

            // An absent "language" property leaves Language null.
            if (sortFieldObject[LanguageJName] != null)
            {
                sortField.Language = (string)sortFieldObject[LanguageJName];
            }

            return sortField;
        }

        public bool IsPriref
        {
            get
            {
                // Needs FieldInfo to be set, since it is read without a null check. The comparison
                // ignores case, so "PRIREF" also matches.
                return string.Compare(this.FieldInfo.Name, "priref", true) == 0;
            }
        }

        public bool IsLinkedField
        {
            get
            {
                return FieldInfo != null ? FieldInfo.IsLinked : false;
            }
        }

        public string LinkRefTag
        {
            get
            {
                return this.IsLinkedField ? this.FieldInfo?.LinkRefTag : null;
            }
        }
    }
}
