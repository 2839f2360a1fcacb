/*
 * Index write failure whose message names the index, priref, key and optional domain; all of these
 * except priref are also kept as properties.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class IndexWriteException : DatabaseWriteException
	{
        public IndexWriteException()
        { }

        public IndexWriteException(string message) : base(message)
        { }

	    /// <summary>
	    /// A null key or innerException throws in the base call, before the body runs. Example:
	    /// index title, priref 12, key abc and domain en give "Error writing for index: title,
	    /// priref: 12, key : 'abc', domain: 'en'", then a newline, then the inner message.
	    /// </summary>
	    public IndexWriteException(string indexName, object key, string domain, int priref, Exception innerException)
			: base("Error writing for index: " + indexName + ", priref: " + priref + ", key : '" + key.ToString() + "', domain: '" + domain + "'\n" + innerException.Message, innerException)
	    {
			IndexName      = indexName;
			Key            = key;
			Domain         = domain;
            Message        = innerException.Message;
            InnerException = innerException;
	    }

        public IndexWriteException(string indexName, object key, int priref, Exception innerException)
            : base("Error writing for index: " + indexName + ", priref: " + priref + ", key : '" + key.ToString() + "'\n" + innerException.Message, innerException)
        {
            IndexName      = indexName;
            Key            = key;
            Message        = innerException.Message;
            InnerException = innerException;
        }
        
        public string IndexName { get; private set; }
        public object Key { get; private set; }
        public string Domain { get; private set; }
        /// <summary>
        /// Message and InnerException hide the base members. Read through this type, they give the
        /// inner exception's message; read through Exception, they give the composed text.
        /// </summary>
        public string Message { get; private set; }
        public Exception InnerException { get; private set; }
	}
}
