/*
 * IncludeField puts out every occurrence when SearchTree is null, and otherwise tests each
 * occurrence against it.
 */
namespace Pelnemex.Interfaces
{
	public interface IRequestedField
	{
		IFieldInfo FieldInformation { get; }
		string LinkedSearch { get; }
		ISearchTree SearchTree { get; }
		IRequestedFieldList SubFields { get; set; }
	}
}
