/*
 * Declares a store of records addressed by a string fdName. Records are added or cleared per name,
 * and the indexer returns the IFacsEntry for that name. The remaining members read, write, count,
 * search, copy, sort and total values addressed by name, tag and occurrence number.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Eval.Interfaces
{
	public interface IRecordStorage
	{
		string DataLanguageId { get; set; }
		double ErrorCode { get; set; }
		/// <summary>
		/// Read-only indexer; implementations decide what an unknown name yields.
		/// </summary>
		IFacsEntry this[string fdName] { get; }

		void AddRecord(string fdName, IPelnemexRecord record);
		void Clear(string fdName);
		string EnumCode(string fdname, string tag, int occ);
		string EnumValue(string text, string fdname, string tag, int language = -1);
		/// <summary>
		/// GetStrTag and StoreStrTag each take an optional language as either a number or a string;
		/// omitting the numeric one passes -1.
		/// </summary>
		string GetStrTag(string fdname, string tag, int occ, int languageNo = -1);
		string GetStrTag(string fdname, string tag, int occ, string language);
		void Null(string fdname, string tag, int occ);
		int RecCopy(string destinationFdName, string sourceFdName);
		int RepCnt(string fdname, string tag);
		int RepCopy(string destinationFdName, string destinationTag, string sourceFdName, string sourceTag);
		int RepFind(string fdname, string tag, int startOcc, string searchValue, int options);
		int RepIns(string fdname, string tag, int occ, string data);
		double RepMax(string fdname, string tag);
		double RepMin(string fdname, string tag);
		int RepSort(string fdname, string tag, int mode);
		double RepSum(string fdname, string tag);
		void StoreStrTag(string fdname, string tag, int occ, string data);
		void StoreStrTag(string fdname, string tag, int occ, string language, string data);
		int IsIn(string fdname, double priref);
	}
}
