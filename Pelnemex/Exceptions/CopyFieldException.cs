/*
 * Raised when a field copy names one tag as both source and destination; that tag is kept in Tag.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class CopyFieldException : Exception
	{
		public CopyFieldException(string tag) : base(string.Format("source and destination tag '{0}' are the same.", tag)) { 
			Tag = tag; 
		}

		public string Tag { get; private set; }
	}
}
