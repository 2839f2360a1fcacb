/*
 * Reports a string compare options value that is not accepted, keeping the raw integer.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InvalidStringCompareOptionsException : Exception
	{
		public InvalidStringCompareOptionsException(int options) : base(string.Format("Invalid string compare options: '{0}'", options)) {
			Options = options;
		}

		public int Options { get; private set; }
	}
}
