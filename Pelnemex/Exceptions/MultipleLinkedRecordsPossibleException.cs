/*
 * Reports link data that matches more than one possible target record, optionally within a domain.
 * All values used in the message are also kept as properties.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class MultipleLinkedRecordsPossibleException : Exception
	{
		/// <summary>
		/// Domain stays null with this constructor.
		/// </summary>
		public MultipleLinkedRecordsPossibleException(string databaseName, int priref, string tag,	int occ, string data) 
			: base(string.Format("Multiple possible links in '{0}' for record '{1}', {2}[{3}]={4}", 
				databaseName, priref, tag, occ, data)) {
				DatabaseName = databaseName;
				Priref       = priref;
				Tag          = tag;
				Occ          = occ;
                FieldData    = data;
		}

        /// <summary>
        /// ("people", 5, "au", 1, "Smith", "d1") gives "Multiple possible links in 'people' for
        /// record '5', au[1]=Smith, domain='d1'".
        /// </summary>
        public MultipleLinkedRecordsPossibleException(string databaseName, int priref, string tag, int occ, string data, string domain)
            : base(string.Format("Multiple possible links in '{0}' for record '{1}', {2}[{3}]={4}, domain='{5}'",
                databaseName, priref, tag, occ, data, domain))
        {
            DatabaseName = databaseName;
            Priref = priref;
            Tag = tag;
            Occ = occ;
            FieldData = data;
            Domain = domain;
        }

		public string DatabaseName { get; private set; }
		public int Priref { get; private set; }
		public string Tag { get; private set; }
		public int Occ { get; private set; }
        public string FieldData { get; private set; }
		public string Domain { get; private set; }
    }
}
