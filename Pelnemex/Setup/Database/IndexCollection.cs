using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {
    /// <summary>
    /// Collection object for IndexInfo
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(IndexInfo))]
    public class IndexCollection : List<IIndexInfo>, IIndexCollection {
    }
}
