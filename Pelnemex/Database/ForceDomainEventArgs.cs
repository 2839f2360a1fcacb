using System;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event argument related to when a hitlist is used to force new domain values on a database.
    /// </summary>
	public class ForceDomainEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ForceDomainEventArgs(string database, int priref, string domain)
        {
            // The values are fixed at construction and read back through the properties and
            // ToString.
            Database = database;
            Priref = priref;
            Domain = domain;
        }

        /// <summary>
        /// Returns a string that represents the current event argument.
        /// </summary>
        /// <returns> "New domain forced in 'database', priref = priref, domain = 'domain'"</returns>
        public override string ToString()
        {
            // Example: database "people", priref 5, domain "x" gives "New domain forced in
            // 'people', priref = 5, domain = 'x'".
            return "New domain forced in '" + Database + "', priref = " + Priref + ", domain = '" + Domain + "'";
        }

        /// <summary>
        /// Database
        /// </summary>	
        public string Database { get; private set; }
        /// <summary>
        /// Priref
        /// </summary>	
        public int Priref { get; private set; }
        /// <summary>
        /// Domain
        /// </summary>	
        public string Domain { get; private set; }
    }
}
