/*
 * Reports an invalid index key for one occurrence of a tag in a record.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class InvalidKeyException : Exception
	{
	    /// <summary>
	    /// record and ex must be non-null. ex becomes the real InnerException, and the message
	    /// starts with the record's priref. The Message property declared here holds only ex's
	    /// message, while Exception.Message holds the full text.
	    /// </summary>
	    public InvalidKeyException(IPelnemexRecord record, string tag, int occ, string data, Exception ex)
			: base("Priref: " + record.Priref + ", Invalid key for tag: '" + tag + "', occurrence: " + occ + ", data: '" + data + "'\n(" + ex.Message + ")", ex)
	    {
			Tag     = tag;
			Occ     = occ;
	        Data    = data;
		    Message = ex.Message;
	    }

        public string Tag { get; private set; }
	    public int Occ { get; private set; }
	    public string Data { get; private set; }
		public string Message { get; private set; }
	}
}
