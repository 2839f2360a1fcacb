/*
 * Search error for a token that is not a valid integer, keeping the token.
 */
namespace Pelnemex.Exceptions
{
	public class InvalidIntegerException : SearchException
	{
		public InvalidIntegerException(string token) : base(string.Format("Invalid integer value '{0}' found.", token)) {
			Token = token;
		}

		public string Token { get; private set; }
	}
}
