/*
 * A serializable list of a method's sort fields that can be cloned entry by entry.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Setup.Application
{
    [Serializable]
    public class MethodSortCollection : List<MethodSortInfo>
    {
        /// <summary>
        /// Each entry is cloned into a new collection, so the copy shares no sort entries with the
        /// source.
        /// </summary>
        public object Clone()
        {
            MethodSortCollection methodSortCollection = new MethodSortCollection();

            foreach (MethodSortInfo methodSortInfo in this)
            {
                methodSortCollection.Add((MethodSortInfo)methodSortInfo.Clone());
            }

            return methodSortCollection;
        }
    }
}
