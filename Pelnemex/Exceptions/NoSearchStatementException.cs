/*
 * Fixed-message error for an empty input to the search parser.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class NoSearchStatementException : Exception
	{
		public NoSearchStatementException() : base("No search statement to parse.") { }
	}
}
