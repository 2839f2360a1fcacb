/*
 * Holds the XName values used as element names in Pelnemex XML documents, one static field per
 * name. Each field is made by casting a plain string to XName, so no name has an XML namespace.
 * Because XName instances are atomized, a field compares equal to any element name built from the
 * same string.
 */
using System.Xml.Linq;

namespace Pelnemex.Constants
{
    public static class PelnemexXmlElement
    {
        /// <summary>
        /// Names are matched case-sensitively, so only the exact casing "pelnemexXML" matches this
        /// field.
        /// </summary>
        public static XName PelnemexXml = (XName)"pelnemexXML";
        public static XName PelnemexJson = (XName)"pelnemexJSON";
        public static XName RecordList = (XName)"recordList";
        public static XName Diagnostic = (XName)"diagnostic";
        public static XName Hits = (XName)"hits";
        public static XName Error = (XName)"error";
        public static XName Info = (XName)"info";
        public static XName Record = (XName)"record";
        public static XName Priref = (XName)"priref";
        public static XName Created = (XName)"created";
        public static XName Creation = (XName)"creation";
        public static XName Modification = (XName)"modification";
        public static XName Selected = (XName)"selected";
        public static XName Field = (XName)"field";
        public static XName Tag = (XName)"tag";
        public static XName Occ = (XName)"occ";
        public static XName Invariant = (XName)"invariant";
        public static XName Lang = (XName)"lang";
        public static XName Cd = (XName)"cd";
        public static XName Cu = (XName)"cu";
        public static XName Md = (XName)"md";
        public static XName Mu = (XName)"mu";
        public static XName Value = (XName)"value";
    }
}
