/*
 * Reports that a field has more than one preferred term. The message is built by static helpers
 * before the base constructor runs, listing every term's data, and the terms themselves are kept
 * in Terms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class MultiplePreferedTermsFoundException : Exception
	{
		public MultiplePreferedTermsFoundException(IFieldInfo fieldInfo, IEnumerable<IPelnemexFieldAttribute> preferredTerms)
			: base(CreateMessage(fieldInfo, preferredTerms))
		{
			Field = fieldInfo.InvariantName;
			Terms = preferredTerms;
		}

		/// <summary>
		/// Static, because it runs inside the base constructor call before any instance state
		/// exists; fieldInfo must be non-null.
		/// </summary>
		static string CreateMessage(IFieldInfo fieldInfo, IEnumerable<IPelnemexFieldAttribute> preferredTerms)
		{
			return string.Format("Multiple preferred terms found for field '{0}', terms={1}", fieldInfo.InvariantName, ListTerms(preferredTerms));
		}

		/// <summary>
		/// Quotes each term's Data and adds a comma-space separator before every term after the
		/// first, so terms "a" and "b" give "'a', 'b'"; an empty sequence gives an empty string.
		/// </summary>
		static string ListTerms(IEnumerable<IPelnemexFieldAttribute> preferredTerms)
		{
			var sb = new StringBuilder();
			foreach (var term in preferredTerms) {
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append('\'');
				sb.Append(term.Data);
				sb.Append('\'');
			}
			return sb.ToString();
		}

		public string Field { get; private set; }
		public IEnumerable<IPelnemexFieldAttribute> Terms { get; private set; }
	}
}
