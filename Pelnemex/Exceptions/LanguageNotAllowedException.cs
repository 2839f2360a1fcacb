/*
 * Signals that a language was supplied where none is allowed, optionally appending extra detail to
 * the message.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class LanguageNotAllowedException : Exception
	{
		public LanguageNotAllowedException()
			: base("Language is not allowed") { }

		public LanguageNotAllowedException(string extrainfo)
			: base(string.Format("Language is not allowed: {0}", extrainfo)) { }
	}
}
