/*
 * Marked serializable; Date is typed object, so any value can be reported and is formatted into
 * the message.
 */
using System;

namespace Pelnemex.Exceptions
{
	[Serializable]
	public class InvalidDateException : Exception
	{
	    public InvalidDateException(object date)
			: base(string.Format("Invalid (partial) date: {0}", date))
	    {
	        Date = date;
	    }

	    public object Date { get; private set; }
	}
}
