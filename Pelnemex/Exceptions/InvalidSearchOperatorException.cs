/*
 * Search error pairing an operator with a field that does not accept it; the field's ToString
 * supplies its name in the message.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class InvalidSearchOperatorException : SearchException
	{
		public InvalidSearchOperatorException(Constants.SearchOperator searchOperator, ISearchField searchField)
			: base(string.Format("Invalid search operator '{0}' for field '{1}'", searchOperator, searchField)) {
			Field      = searchField;
			Operator   = searchOperator;
		}

		public ISearchField Field { get; private set; }
		public Constants.SearchOperator Operator { get; private set; }
	}
}
