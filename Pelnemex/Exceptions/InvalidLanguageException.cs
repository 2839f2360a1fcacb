/*
 * Carries only the offending language number; no message is passed to the base, so the default
 * exception message applies.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InvalidLanguageException : Exception
	{
		public InvalidLanguageException(int language)	{
			Language = language;
		}

		public int Language { get; private set; }
	}
}
