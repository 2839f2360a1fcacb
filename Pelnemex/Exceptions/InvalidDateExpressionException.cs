/*
 * Search error for a date expression that cannot be parsed, keeping the expression text.
 */
namespace Pelnemex.Exceptions
{
	public class InvalidDateExpressionException : SearchException
	{
		public InvalidDateExpressionException(string expression) 
			: base(string.Format("Invalid date expression: '{0}'", expression)) {
			Expression = expression;
		}

		public string Expression { get; private set; }
	}
}
