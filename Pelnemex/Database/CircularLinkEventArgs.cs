using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event arguments related to when a circular reference is detected and removed
    /// </summary>
	public class CircularLinkEventArgs : EventArgs
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public CircularLinkEventArgs(IFieldInfo fieldInfo, int linkref, int priref)
		{
			// FieldInfo must be non-null and have LinkedDatabaseInfo set, because ToString reads
			// FieldInfo.LinkRefTag and FieldInfo.LinkedDatabaseInfo.BaseName without checks.
			FieldInfo = fieldInfo;
			Linkref = linkref;
			Priref = priref;
		}
        
        /// <summary>
        /// Contains the LinkRefTag that resulted in a circular reference
        /// </summary>
	    public IFieldInfo FieldInfo { get; private set; }

        /// <summary>
        /// The linkref with the circular reference
        /// </summary>
	    public int Linkref { get; private set; }

        /// <summary>
        /// The priref of the cirucularly record
        /// </summary>
	    public int Priref { get; private set; }

        /// <summary>
        /// Indicating that the link was removed
        /// </summary>
        /// <returns> "Removed circular link X, link ref tag = <tag> from database <dbname>, record <priref>"</returns>
        public override string ToString()
        {
            // Example: Linkref 12, tag "lr", base "people", priref 40 gives "Removed circular link
            // 12, link ref tag = lr from database people, record 40".
            return "Removed circular link " + Linkref + ", link ref tag = " + FieldInfo.LinkRefTag + " from database "
                   + FieldInfo.LinkedDatabaseInfo.BaseName + ", record " + Priref;
        }
    }
}
