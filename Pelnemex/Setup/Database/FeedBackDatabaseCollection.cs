/*
 * Holds feedback database entries as a serializable list with no behavior of its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database
{
	[Serializable]
	[CollectionDataContract]
	public class FeedBackDatabaseCollection : List<IFeedBackDatabaseInfo>,
		IFeedBackDatabaseCollection
	{
	}
}
