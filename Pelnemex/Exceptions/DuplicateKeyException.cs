/*
 * Index write error for a key already present in a unique index.
 */
namespace Pelnemex.Exceptions
{
	public class DuplicateKeyException : IndexWriteException
	{
		/// <summary>
		/// Tag is stored but left out of the message; ("abc", 5, "ix", "ti") gives "Duplicate key
		/// in unique index 'ix': key='abc', priref=5".
		/// </summary>
		public DuplicateKeyException(string term, int priref, string indexname, string tag)
			: base("Duplicate key in unique index '" + indexname + "': key='" + term + "', priref=" + priref) 
		{
			Term      = term;
			Priref    = priref;
			IndexName = indexname;
			Tag       = tag;
		}

		public string Term { get; private set; }
		public int Priref { get; private set; }
		public string IndexName { get; private set; }
		public string Tag { get; private set; }
	}
}
