/*
 * A list of connections that can be looked up by id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Application
{
	[Serializable]
	[CollectionDataContract]
	[KnownType(typeof(ConnectEntities))]
	public class ConnectEntitiesCollection : List<IConnectEntities>, IConnectEntitiesCollection
	{
		#region IConnectEntitiesCollection Members

		public IConnectEntities Get(string id)
		{
			// List.Find returns the first entry whose Id equals id, or null when none matches.
			return this.Find(e => e.Id == id);
		}

		#endregion
	}
}
