/*
 * Index key: term, read-only domain, index, priref and tag.
 */
namespace Pelnemex.Interfaces
{
	public interface IKeyInfo
	{
		string Term { get; set; }
		string Domain { get; }
		IIndexInfo IndexInfo { get; set; }
		int Priref { get; set; }
		string Tag { get; set; }
	}
}
