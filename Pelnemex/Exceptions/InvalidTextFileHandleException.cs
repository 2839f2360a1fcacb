/*
 * Reports a text file handle that is not valid, keeping the number.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InvalidTextFileHandleException : Exception
	{
		public InvalidTextFileHandleException(int handle) : base(string.Format("Illegal text file handle: {0}", handle)) {
			Handle = handle;
		}

		public int Handle { get; private set; }
	}
}
