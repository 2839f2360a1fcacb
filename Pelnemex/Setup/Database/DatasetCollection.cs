using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {

    /// <summary>
    /// Collection object for DatasetInfo
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(DatasetInfo))]
    public class DatasetCollection : List<IDatasetInfo>, IDatasetCollection {
    }
}
