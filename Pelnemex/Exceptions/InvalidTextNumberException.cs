/*
 * Reports a text number that is not valid, keeping the number for callers.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InvalidTextNumberException : Exception
	{
		public InvalidTextNumberException(int textNumber) : base(string.Format("Illegal text number: {0}", textNumber)) {
			TextNumber = textNumber;
		}

		public int TextNumber { get; private set; }
	}
}
