/*
 * Search error for a pointer file number given as text that is not valid.
 */
namespace Pelnemex.Exceptions
{
	public class InvalidPointerFileNumberException : SearchException
	{
		public InvalidPointerFileNumberException(string pfNumber)
			: base(string.Format("Invalid pointer file number '{0}'", pfNumber)) {
			PfNumber = pfNumber;
		}

		public string PfNumber { get; private set; }
	}
}
