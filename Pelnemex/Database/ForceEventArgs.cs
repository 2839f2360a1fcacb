using System;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event arguments related to when a record is forced
    /// </summary>
	public class ForceEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ForceEventArgs(string databaseName, int priref, string key)
        {
            // The values are fixed at construction and read back through the properties and
            // ToString.
            DatabaseName = databaseName;
            Priref = priref;
            Key = key;
        }

        /// <summary>
        /// Database of the record that is forced
        /// </summary>
        public string DatabaseName { get; private set; }

        /// <summary>
        /// Priref
        /// </summary>	
        public int Priref { get; private set; }

        /// <summary>
        /// Key
        /// </summary>	
        public string Key { get; private set; }

        /// <summary>
        /// Returns a string that represents the current event argument.
        /// </summary>
        /// <returns> "Record forced in 'database', priref = priref, key = 'key'"</returns>
        public override string ToString()
        {
            // Example: "people", 5, "k1" gives "Record forced in 'people', priref = 5, key =
            // 'k1'".
            return "Record forced in '" + DatabaseName + "', priref = " + Priref + ", key = '" + Key + "'";
        }
    }
}
