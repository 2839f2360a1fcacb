using System;
using Pelnemex.Interfaces;
using Pelnemex.AddOn;
using Pelnemex.Dialog;

namespace Pelnemex.Record
{
    /// <summary>
    /// Implementation of the IPelnemexFieldAttribute interface.
    /// </summary>
    public class PelnemexFieldAttribute : IPelnemexFieldAttribute
    {
        /// <summary>
        /// Tag: field name or number
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Occ: 0-based field occurrence
        /// </summary>
        public int Occ { get; set; }

        /// <summary>
        /// Language: ISO language code
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Data value
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// CreationUser: Creation user
        /// </summary>
        public string CreationUser { get; set; }

        /// <summary>
        /// Creation: Creation date/time
        /// </summary>
        public DateTime Creation { get; set; }

        /// <summary>
        /// CreatedIsoDate: ISO date representation of creation date
        /// </summary>
        public string CreatedIsoDate { get { return IsoDate.ToString(Creation); } }

        /// <summary>
        /// ModificationUser: last modification user
        /// </summary>
        public string ModificationUser { get; set; }

        /// <summary>
        /// Modification: last modification date/time
        /// </summary>
        public DateTime Modification { get; set; }

        /// <summary>
        /// ModifiedIsoDate: ISO date representation of last modification date
        /// </summary>
        public string ModifiedIsoDate { get { return IsoDate.ToString(Modification); } }

        /// <summary>
        /// Invariant: attribute is not language-dependent
        /// </summary>
        public bool Invariant { get; set; }

        /// <summary>
        /// MultiLingual: the parent field is language-dependent and has more than one language occurrences
        /// </summary>
        public bool MultiLingual { get; set; }

        /// <summary>
        /// Inherited: whether or not attribute is inherited from nested record
        /// </summary>
        public bool Inherited { get; set; }

        /// <summary>
        /// Returns the string representation of the attribute: [tag][occ,]=[data]
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Example: tag "ti", occurrence 2, language "en" and data "x" give ti[2,en]=x, and a
            // blank language gives ti[2]=x. The attributes built in PelnemexRecord carry 1-based
            // occurrences, so the number shown starts at 1. Data is put out as it is.
            return string.Format("{0}[{1}{2}]={3}", Tag, Occ,
                string.IsNullOrWhiteSpace(Language) ? string.Empty : string.Format(",{0}", Language), Data);
        }
    }
}
