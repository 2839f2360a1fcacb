/*
 * List of internal links that, for a term tag, returns the tag of its broader, equivalent,
 * narrower, pseudonym, pseudonym-for, related, use or used-for counterpart, and tests whether it
 * contains a field.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IInternalLinkCollection : IList<IInternalLinkInfo>
	{
		string BroaderTag(string termTag);
		string EquivalentTag(string termTag);
		string NarrowerTag(string termTag);
		string PseudonymForTag(string termTag);
		string PseudonymTag(string termTag);
		string RelatedTag(string termTag);
		string UseTag(string termTag);
		string UsedForTag(string termTag);
		bool ContainsField(IFieldInfo field);
	}
}
