/*
 * List of IFeedBackDatabaseInfo items that adds nothing beyond IList.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IFeedBackDatabaseCollection : IList<IFeedBackDatabaseInfo>
	{
	}
}
