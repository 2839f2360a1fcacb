/*
 * A requested-field list that also supplies AddToQuery text.
 */
namespace Pelnemex.Interfaces
{
	public interface ISearchFieldList : IRequestedFieldList
	{
		string AddToQuery { get; }
	}
}
