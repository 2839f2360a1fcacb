/*
 * Signals that setting a field value needs a language parameter. One form uses a fixed message,
 * the other identifies the tag, occurrence, record, database and the value being set.
 */
using System;
using Pelnemex.Interfaces; 

namespace Pelnemex.Exceptions
{
	public class LanguageIsRequiredException : Exception
	{
		/// <summary>
		/// All properties keep their default values with this constructor.
		/// </summary>
		public LanguageIsRequiredException()
			: base("Language is required") { }

		/// <summary>
		/// databaseInfo may be null, which leaves the database name empty. (info "books", 7, "ti",
		/// 1, "x") gives "Setting the value for tag 'ti[1]' for record '7' in database 'books'
		/// requires a language parameter (data='x')".
		/// </summary>
		public LanguageIsRequiredException(IPelnemexDatabaseInfo databaseInfo, int priref, string tag, int occ, object value)
			: base(string.Format("Setting the value for tag '{0}[{1}]' for record '{2}' in database '{3}' requires a language parameter (data='{4}')", tag, occ, priref, databaseInfo != null ? databaseInfo.BaseName : "", value)) 
		{
			DatabaseInfo = databaseInfo;
			Priref       = priref;
			Tag          = tag;
			Occ          = occ;
			Value        = value;
		}

		public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }
		public int Priref { get; private set; }
		public string Tag { get; private set; }
		public int Occ { get; private set; }
		public object Value { get; private set; }
	}
}
