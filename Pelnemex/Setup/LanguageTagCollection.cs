/*
 * Serializable list of language tag entries; Clone builds a new list holding new LanguageTagInfo
 * objects with the same tags, so changing a tag in the copy leaves the original entries untouched.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(LanguageTagInfo))]
    public class LanguageTagCollection : List<ILanguageTagInfo>, ILanguageTagCollection, ICloneable
    {
        /// <summary>
        /// Copy the collection with copies of its language tags.
        /// </summary>
        public object Clone()
        {
            LanguageTagCollection collection = new LanguageTagCollection();
            foreach (ILanguageTagInfo info in this)
            {
                // Only Tag is carried into each new entry.
                collection.Add(new LanguageTagInfo { Tag = info.Tag });
            }
            return collection;
        }
    }
}
