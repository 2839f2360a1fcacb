/*
 * Rebuilds a record as it stood before a target version date, using XML read from the journal. The
 * constructor hands nulls to the base class and then sets the engine, the cutoff version and the
 * processing options. Init then attaches the database info and either parses the XML or stamps
 * both dates with the current time. FromXml reads the priref and the record dates, then replays
 * each field element that was modified before the cutoff and whose tag the database knows, copying
 * its creation and modification metadata onto the resulting field. The cutoff and DatabaseInfo
 * must both be set before FromXml runs.
 */
using System;
using Pelnemex.Interfaces;
using Pelnemex.Constants;
using System.Xml.Linq;
using Pelnemex.AddOn;

namespace Pelnemex.Record
{
    /// <summary>
    /// Implementation of PelnemexRecord to read older versions of a record from the journal.
    /// </summary>
    public class PelnemexJournalRecord : PelnemexRecord
    {
        #region fields

        /// <summary>
        /// Exclusive cutoff: field elements whose md attribute is at or after this value are left
        /// out of the rebuilt record.
        /// </summary>
        private readonly DateTime version;
        /// <summary>
        /// Set only by FromXml, so it stays null when the record is built without XML.
        /// </summary>
        private string sourceXml;

        #endregion

        #region xml elements, elements and attributes

        private const string PrirefName = "priref";
        private const string RecordName = "record";
        private const string CreationName = "creation";
        private const string ModificationName = "modification";
        private const string OccName = "occ";
        private const string TagName = "tag";
        private const string InvariantName = "invariant";
        private const string LangName = "lang";
        private const string CdName = "cd";
        private const string CuName = "cu";
        private const string MdName = "md";
        private const string MuName = "mu";
        private const string FieldName = "field";

        #endregion

        /// <summary>
        /// Creates an instance of the PelnemexJournalRecord class.
        /// </summary>
        /// <param name="databaseEngine">database engine reference</param>
        /// <param name="databaseInfo">database info reference</param>
        /// <param name="xml">XML from the journal</param>
        /// <param name="version">Target version date</param>
        public PelnemexJournalRecord(IDatabaseEngine databaseEngine, IPelnemexDatabaseInfo databaseInfo, string xml, DateTime version)
            : base((IPelnemexDatabaseInfo)null, (string)null, (FieldIgnoredDelegate)null)
        {
            // The base constructor received nulls, so the engine is assigned here, and version is
            // assigned before Init because FromXml filters on it.
            base.DatabaseEngine = databaseEngine;
            this.version = version;
            base.ProcessingOptions = RecordProcessingOptions.Validated | RecordProcessingOptions.NormalizedForGeneration;
            Init(databaseInfo, xml);
        }

        /// <summary>
        /// Returns the source XML used to create the record instance (or null, if no XML was given).
        /// </summary>
        public string Xml
        {
            get
            {
                return sourceXml;
            }
        }

        #region internal method: Init

        internal void Init(IPelnemexDatabaseInfo databaseInfo, string xml)
        {
            // Must come before parsing, because FromXml looks up every field tag through
            // DatabaseInfo.
            base.DatabaseInfo = databaseInfo;
            Init(xml);
        }

        private void Init(string xml)
        {
            if (xml != null)
            {
                FromXml(xml);
                return;
            }
            // With no XML, the chained assignment gives both timestamps the same single
            // DateTime.Now value.
            Modification = Creation = DateTime.Now;
        }

        #endregion

        #region helper method: FromXML

        internal void FromXml(string xml)
        {
            sourceXml = xml;

            var recordElement = XDocument.Parse(xml).Element(RecordName);
            // The priref attribute is required: if it is missing, the .Value access throws, and a
            // non-numeric value throws FormatException.
            Priref = int.Parse(recordElement.Attribute(PrirefName).Value);
            var xCreation = recordElement.Attribute(CreationName);
            if (xCreation != null)
            {
                Creation = DateTime.Parse(xCreation.Value);
            }
            var xModification = recordElement.Attribute(ModificationName);
            if (xModification != null)
            {
                Modification = DateTime.Parse(xModification.Value);
            }

            foreach (var xField in recordElement.Elements(FieldName))
            {
                // process all <field> elements from the journal
                // that are last modified BEFORE the target version date
                var xMd = xField.Attribute(MdName);
                // The comparison is strict, so a field whose md equals the version is dropped, and
                // a field with no md attribute is always kept.
                if (xMd != null && DateTime.Parse(xMd.Value) >= version)
                {
                    continue;
                }
                string xTag = xField.Attribute(TagName).Value;
                // Tags that the database info does not recognise are skipped silently rather than
                // raising an error.
                if (DatabaseInfo.FindFieldByTagOrName(xTag) == null)
                {
                    continue;
                }
                // The occ and tag attributes are required, and a missing one throws when .Value is
                // read.
                int xOcc = int.Parse(xField.Attribute(OccName).Value);
                var xInvariant = xField.Attribute(InvariantName);
                // When the invariant attribute is absent, the field is treated as
                // language-dependent.
                bool invariant = xInvariant != null ? bool.Parse(xInvariant.Value) : false;
                var xLang = xField.Attribute(LangName);
                IPelnemexField pelnemexField;
                // Only the language-aware overload receives the invariant flag, so without lang
                // the flag is not passed on.
                if (xLang != null)
                {
                    pelnemexField = SetFieldInternal(xTag, xOcc, xLang.Value, xField.Value, invariant, true);
                }
                else
                {
                    pelnemexField = SetFieldInternal(xTag, xOcc, (object)xField.Value, true);
                }
                var xCd = xField.Attribute(CdName);
                if (xCd != null)
                {
                    pelnemexField.Creation = DateTime.Parse(xCd.Value);
                }
                var xCu = xField.Attribute(CuName);
                if (xCu != null)
                {
                    pelnemexField.CreationUser = xCu.Value;
                }
                // Reuses the md attribute already checked by the version filter above.
                if (xMd != null)
                {
                    pelnemexField.Modification = DateTime.Parse(xMd.Value);
                }
                var xMu = xField.Attribute(MuName);
                if (xMu != null)
                {
                    pelnemexField.ModificationUser = xMu.Value;
                }
            }
        }

        #endregion
    }
}
