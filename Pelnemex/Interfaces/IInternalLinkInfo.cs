/*
 * One internal link of a LinkType: the term tag and the tags of its broader, narrower, related,
 * equivalent, use and used-for terms and the semantic factor pair, clonable and written to a
 * binary stream.
 */
using Pelnemex.Constants;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IInternalLinkInfo
	{
		void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);
		string BroaderTermTag { get; set; }
		object Clone();
		bool ContainsField(IFieldInfo field);
		string EquivalentTermTag { get; set; }
		InternalLinkType LinkType { get; set; }
		string NarrowerTermTag { get; set; }
		string RelatedTermTag { get; set; }
		string SemanticFactorForTag { get; set; }
		string SemanticFactorTag { get; set; }
		string TermTag { get; set; }
		string UseTermTag { get; set; }
		string UsedForTag { get; set; }
	}
}
