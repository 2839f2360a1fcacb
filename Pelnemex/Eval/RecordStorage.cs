using System;
using System.Collections.Generic;
using Pelnemex.Eval.Interfaces;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;

namespace Pelnemex.Eval
{
    /// <summary>
    /// The records an ADAPL program works on, each in a FACS entry under its fd name ("pelnemex_lite" for the record
    /// the program runs for), and the field functions of ADAPL on them.
    /// </summary>
    public class RecordStorage : IRecordStorage
    {
        /// <summary>
        /// Fd names compare ordinally and ignore case, so "Lite" and "lite" share one entry.
        /// </summary>
        private readonly Dictionary<string, IFacsEntry> entries = new Dictionary<string, IFacsEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets or sets the data language.
        /// </summary>
        public string DataLanguageId { get; set; }

        /// <summary>
        /// Gets or sets the error code of the last FACS operation (&amp;E).
        /// </summary>
        public double ErrorCode { get; set; }

        /// <summary>
        /// Gets the entry of an fd name, null when it has none.
        /// </summary>
        public IFacsEntry this[string fdName]
        {
            get
            {
                IFacsEntry entry;
                // A null fd name gives null here instead of the ArgumentNullException that
                // Dictionary throws for a null key.
                return fdName != null && entries.TryGetValue(fdName, out entry) ? entry : null;
            }
        }

        /// <summary>
        /// Puts a record under an fd name, in the entry it already has if any.
        /// </summary>
        public void AddRecord(string fdName, IPelnemexRecord record)
        {
            var entry = this[fdName];
            // Reusing the entry keeps its Path and HitList; only the record is replaced.
            if (entry != null)
            {
                entry.Record = record;
            }
            else
            {
                // The entry keeps the case of the fd name as first added, even when later calls
                // differ in case.
                entries[fdName] = new FacsEntry(fdName, record);
            }
        }

        /// <summary>
        /// Empties the record of an fd name.
        /// </summary>
        public void Clear(string fdName)
        {
            // This and every other field function throw AdaplException when the fd name has no
            // entry or its entry has no record.
            Record(fdName).Clear();
        }

        /// <summary>
        /// The neutral value of an enumerative field occurrence, which is what the record holds.
        /// </summary>
        public string EnumCode(string fdname, string tag, int occ)
        {
            // The stored neutral value is returned untranslated. A missing occurrence gives an
            // empty string.
            return Record(fdname).GetField(tag, occ) ?? string.Empty;
        }

        /// <summary>
        /// The text of a neutral value of an enumerative field in a language (-1: the neutral value itself), empty
        /// when the field has no such value.
        /// </summary>
        public string EnumValue(string text, string fdname, string tag, int language = -1)
        {
            var record = Record(fdname);
            // Missing database info, an unknown field or an unknown value all give an empty string
            // rather than an error.
            var field = record.DatabaseInfo != null ? record.DatabaseInfo.FindFieldByTagOrName(tag) : null;
            var value = field != null ? field.FindEnumerationValue(text) : null;
            if (value == null)
            {
                return string.Empty;
            }
            return language < 0 ? value.NeutralValue : value.GetLanguageValue(language);
        }

        /// <summary>
        /// A field occurrence; the tag may also be a field name in the interface language languageNo.
        /// </summary>
        public string GetStrTag(string fdname, string tag, int occ, int languageNo = -1)
        {
            var record = Record(fdname);
            // A name is looked up only when a language is given. A tag that matches no field is
            // used as given.
            if (languageNo >= 0 && record.DatabaseInfo != null)
            {
                var field = record.DatabaseInfo.FindFieldByTagOrName(tag, languageNo);
                if (field != null)
                {
                    tag = field.Tag;
                }
            }
            return record.GetField(tag, occ) ?? string.Empty;
        }

        /// <summary>
        /// A field occurrence in a data language.
        /// </summary>
        public string GetStrTag(string fdname, string tag, int occ, string language)
        {
            return Record(fdname).GetField(tag, occ, language) ?? string.Empty;
        }

        /// <summary>
        /// Removes an occurrence of a field, or all of them for occurrence 0.
        /// </summary>
        public void Null(string fdname, string tag, int occ)
        {
            Record(fdname).Null(tag, occ);
        }

        /// <summary>
        /// Copies the record of one fd name into another's.
        /// </summary>
        public int RecCopy(string destinationFdName, string sourceFdName)
        {
            // The destination needs an entry of its own already, because this never creates one.
            // It always returns 0.
            Entry(destinationFdName).Record = Record(sourceFdName).Copy();
            return 0;
        }

        /// <summary>
        /// The number of occurrences of a field.
        /// </summary>
        public int RepCnt(string fdname, string tag)
        {
            return Record(fdname).RepCount(tag);
        }

        /// <summary>
        /// Replaces the occurrences of a field by those of another field; returns their number.
        /// </summary>
        public int RepCopy(string destinationFdName, string destinationTag, string sourceFdName, string sourceTag)
        {
            // Both records are fetched before anything changes, so a missing fd name throws while
            // the destination is still untouched.
            var source = Record(sourceFdName);
            var destination = Record(destinationFdName);
            var count = source.RepCount(sourceTag);
            // The values are read before the destination is emptied. Copying a field onto itself
            // (same fd name and tag) therefore keeps its values instead of losing them.
            var values = new List<string>();
            for (var occ = 1; occ <= count; occ++)
            {
                values.Add(source.GetField(sourceTag, occ));
            }
            // Occurrence 0 removes every occurrence, so the destination ends with exactly count
            // occurrences, and none when count is 0.
            destination.Null(destinationTag, 0);
            for (var occ = 1; occ <= count; occ++)
            {
                destination.SetField(destinationTag, occ, values[occ - 1]);
            }
            return count;
        }

        /// <summary>
        /// The first occurrence from startOcc on that holds the value (0: none).
        /// </summary>
        public int RepFind(string fdname, string tag, int startOcc, string searchValue, int options)
        {
            return Record(fdname).RepFind(tag, startOcc, searchValue, options);
        }

        /// <summary>
        /// Inserts an occurrence before occurrence occ; returns occ.
        /// </summary>
        public int RepIns(string fdname, string tag, int occ, string data)
        {
            Record(fdname).RepIns(tag, occ, data);
            // Returns occ exactly as it was passed in.
            return occ;
        }

        /// <summary>
        /// The largest number among the occurrences of a field.
        /// </summary>
        public double RepMax(string fdname, string tag)
        {
            return Record(fdname).RepMax(tag);
        }

        /// <summary>
        /// The smallest number among the occurrences of a field.
        /// </summary>
        public double RepMin(string fdname, string tag)
        {
            return Record(fdname).RepMin(tag);
        }

        /// <summary>
        /// Sorts the occurrences of a field.
        /// </summary>
        public int RepSort(string fdname, string tag, int mode)
        {
            Record(fdname).RepSort(tag, mode);
            // Always returns 0.
            return 0;
        }

        /// <summary>
        /// The sum of the numbers among the occurrences of a field.
        /// </summary>
        public double RepSum(string fdname, string tag)
        {
            return Record(fdname).RepSum(tag);
        }

        /// <summary>
        /// Sets a field occurrence.
        /// </summary>
        public void StoreStrTag(string fdname, string tag, int occ, string data)
        {
            Record(fdname).SetField(tag, occ, data);
        }

        /// <summary>
        /// Sets a field occurrence in a data language.
        /// </summary>
        public void StoreStrTag(string fdname, string tag, int occ, string language, string data)
        {
            Record(fdname).SetField(tag, occ, language, data);
        }

        /// <summary>
        /// 1 when the priref is in the hit list of the fd name, else 0.
        /// </summary>
        public int IsIn(string fdname, double priref)
        {
            // This uses Entry and not Record, so an fd name with a hit list but no record still
            // works. A fractional priref is truncated, so 12.7 checks 12. Without a hit list the
            // result is 0.
            var hitList = Entry(fdname).HitList;
            return hitList != null && hitList.Contains((int)priref) ? 1 : 0;
        }

        /// <summary>
        /// Throws AdaplException when the fd name has no entry.
        /// </summary>
        private IFacsEntry Entry(string fdName)
        {
            var entry = this[fdName];
            if (entry == null)
            {
                throw new AdaplException(string.Format("No record under fd name '{0}'", fdName));
            }
            return entry;
        }

        /// <summary>
        /// Also throws when the entry has no record, with the same message as Entry, so the two
        /// cases read alike.
        /// </summary>
        private IPelnemexRecord Record(string fdName)
        {
            var record = Entry(fdName).Record;
            if (record == null)
            {
                throw new AdaplException(string.Format("No record under fd name '{0}'", fdName));
            }
            return record;
        }
    }
}
