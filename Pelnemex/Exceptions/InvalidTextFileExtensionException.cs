/*
 * Fixed-message error stating that text files must have the .txt extension.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InvalidTextFileExtensionException : Exception
	{
		public InvalidTextFileExtensionException() : base("Text files must have the extension .txt") { }
	}
}
