using System;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event arguments describing a resolved link.
    /// </summary>
    public class ResolvedLinkEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor for link-resolved event arguments.
        /// </summary>
        /// <param name="priref">Record identity on which the link-resolution was performed.</param>
        /// <param name="tag">Tag used localised in current database.</param>
        /// <param name="occ">Occurrence of the field.</param>
        /// <param name="data">Resolved data.</param>
        /// <param name="linkRefTag">Link-ref tag.</param>
        /// <param name="linkRef">Link.</param>
        /// <param name="linkedDatabase">Name of linked database.</param>
        public ResolvedLinkEventArgs(int priref, string tag, int occ, string data, string linkRefTag, int linkRef, string linkedDatabase)
        {
            // The values are stored as given, with no checks. The setters are private, so the
            // arguments cannot change after they are created.
            Priref = priref;
            Tag = tag;
            Occ = occ;
            Data = data;
            LinkRefTag = linkRefTag;
            LinkRef = linkRef;
            LinkedDatabase = linkedDatabase;
        }

        /// <summary>
        /// Get the record identity on which the link-resolution was performed.
        /// </summary>
        public int Priref { get; private set; }

        /// <summary>
        /// Get the tag which identifica a field in the database from where the link-resolution was performed.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Get the occurence of the field.
        /// </summary>
        public int Occ { get; private set; }

        /// <summary>
        /// Get the resolved data.
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// Get the link-ref tag in the linked database.
        /// </summary>
        public string LinkRefTag { get; private set; }

        /// <summary>
        /// Get the link to the linked database.
        /// </summary>
        public int LinkRef{ get; private set; }

        /// <summary>
        /// Get the name of the linked database.
        /// </summary>
        public string LinkedDatabase { get; private set; }

        /// <summary>
        /// Human readable format.
        /// </summary>
        /// <returns>The identification.</returns>
        public override string ToString()
        {
            // Data is printed inside single quotes nested in double quotes, with no escaping of
            // its contents.
            return $"Resolved link for record: {Priref}, Tag={Tag}, Occ={Occ}, \"Data='{Data}'\", LinkRefTag={LinkRefTag}, linkRef={LinkRef}, Linked database={LinkedDatabase}";
        }

    }
}
