/*
 * Fixed-message error for an invalid unique key.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InvalidUniqueKeyException : Exception
	{
		public InvalidUniqueKeyException() : base("Invalid unique key") { }
	}
}
