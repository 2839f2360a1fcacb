/*
 * List of ILanguageTagInfo items that adds nothing beyond IList.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface ILanguageTagCollection : IList<ILanguageTagInfo>
	{
	}
}
