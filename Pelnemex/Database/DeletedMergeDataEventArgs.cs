using System;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event argument related to when merge data are removed when linked parent records are removed 
    /// </summary>
	public class DeletedMergeDataEventArgs: EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeletedMergeDataEventArgs(int priref, string tag, int occ, string linkRefTag, string linkedDatabase, string data = null)
        {
            // Data defaults to null, and ToString then uses the "empty merge data" wording.
            Priref = priref;
            Tag = tag;
            Occ = occ;
            LinkRefTag = linkRefTag;
            LinkedDatabase = linkedDatabase;
            Data = data;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeletedMergeDataEventArgs(int priref, string tag, int occ, string linkRefTag, string linkedDatabase)
            : this(priref, tag, occ, linkRefTag, linkedDatabase, null)
        {
        }

        /// <summary>
        /// Priref
        /// </summary>	
        public int Priref { get; private set; }
        /// <summary>
        /// Tag
        /// </summary>	
        public string Tag { get; private set; }
        /// <summary>
        /// Occ
        /// </summary>	
        public int Occ { get; private set; }
        /// <summary>
        /// Data
        /// </summary>	
        public string Data { get; private set; }
        /// <summary>
        /// LinkRefTag
        /// </summary>	
        public string LinkRefTag { get; private set; }
        /// <summary>
        /// LinkRef
        /// </summary>	
        public int LinkRef { get; private set; }
        /// <summary>
        /// LinkedDatabase
        /// </summary>	
        public string LinkedDatabase { get; private set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            // Null or empty Data selects the shorter message without the Data part. Example:
            // "Deleted empty merge data for record: 7, Tag=ab, Occ=2, LinkRefTag=lr, Linked
            // database=people".
            return !String.IsNullOrEmpty(Data) ? "Deleted merge data for record: " + Priref + ", Tag=" + Tag + ", Occ=" + Occ + ", LinkRefTag=" + LinkRefTag + ", Linked database=" + LinkedDatabase + ", Data = '" + Data + "'"
                                               : "Deleted empty merge data for record: " + Priref + ", Tag=" + Tag + ", Occ=" + Occ + ", LinkRefTag=" + LinkRefTag + ", Linked database=" + LinkedDatabase;
        }
    }
}
