/*
 * Field definitions keyed by tag: the indexer and Contains take a tag, while Get takes a position.
 * Lookups by name (optionally in a language), group, link-ref tag or merge tag are also offered,
 * as are filters for automatic numbering, default value and temporary fields. CollectionChanged
 * reports changes, and Values can be read or replaced whole.
 */
using Pelnemex.Constants;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Pelnemex.Interfaces
{
	public interface IFieldInfoCollection
	{
		IFieldInfo this[string tag] { get; }
		void Add(IFieldInfo fieldInfo);
		void Clear();
		event NotifyCollectionChangedEventHandler CollectionChanged;
		bool Contains(string tag);
		int Count { get; }
		IFieldInfo Get(int index);
		IEnumerable<IFieldInfo> GetAutomaticNumberingFields();
		IEnumerable<IFieldInfo> GetByGroup(string name);
		IFieldInfo GetByLinkRef(string linkRefTag);
		IFieldInfo GetByMergeTag(string tag);
		IFieldInfo GetByName(string fieldName);
		IFieldInfo GetByName(string fieldName, LanguageType language);
		IEnumerable<IFieldInfo> GetDefaultValueFields();
		IEnumerable<IFieldInfo> GetTemporaryFields();
		void Remove(IFieldInfo fieldInfo);
		IEnumerable<IFieldInfo> Values { get; set; }
		void Refresh();
		bool IsMultiLingual(string tag);
		bool IsNonPersistent(string tag);
	}
}
