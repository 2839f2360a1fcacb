using System.Collections.Generic;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// The scan key list is a list of keys scanned from an index
    /// on either a local or remote database. For each key will
    /// there be outputted some descriptive text.<br/>
    /// The order in which the database prireferences are outputted from
    /// the scan the descriptive text can take different forms:
    /// <ul>
    /// <li>For each key there exists several priref references
    /// that references the descriptive text. In this scenario
    /// the keys priref list will be outputted in the same order
    /// as the descriptive text priref list</li>
    /// <li>The key points to a set of descriptive priref,
    /// meaning that each database priref reference has the same
    /// descriptive text. It is the concatenation of the descriptive text
    /// that is outputted.</li>
    /// </ul>
    /// </summary>
    public class ScanKeyList : List<IScanKey>, IScanKeyList
    {
        /// <summary>
        /// First key of list.
        /// </summary>
        public string FirstKey
        {
            // An empty list gives null here instead of throwing.
            get { return Count <= 0 ? null : this[0].Key; }
        }

        /// <summary>
        /// Last key of list.
        /// </summary>
        public string LastKey
        {
            // This also gives null when the list is empty. When the list holds one key, FirstKey
            // and LastKey are the same key.
            get { return Count <= 0 ? null : this[Count-1].Key; }
        }
    }
}
