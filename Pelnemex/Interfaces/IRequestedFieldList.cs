/*
 * Requested fields that can be enumerated, counted and found by name. ReturnField takes a field
 * definition and answers yes or no for it.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IRequestedFieldList : IEnumerable<IRequestedField>
	{
		int Count { get; }
		IRequestedField GetFieldByName(string fieldName);
		bool ReturnField(IFieldInfo fieldInfo);
	}
}
