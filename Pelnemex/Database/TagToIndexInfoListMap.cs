/*
 * Finds the indexes that belong to index tags and caches the answer per database info and per tag.
 * The public method unions the per-tag sets, so an index matched by several tags appears once.
 */
using System.Collections.Generic;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    internal class TagToIndexInfoListMap
    {
        /// <summary>
        /// Maps a list of index tags to an existing list of indexes
        /// A range of names are possible so a list of indexes may be returned
        /// </summary>
        internal static IEnumerable<IIndexInfo> GetIndexList(
            IPelnemexDatabaseInfo databaseInfo,
            IEnumerable<string> tagList)
        {
            Dictionary<string, HashSet<IIndexInfo>> dic;
            // Cache entries are created on first use and never removed, so later changes to a
            // database's index list are not seen for tags already looked up.
            if (!cache.TryGetValue(databaseInfo, out dic))
            {
                dic = cache[databaseInfo] = new Dictionary<string, HashSet<IIndexInfo>>();
            }

            var set = new HashSet<IIndexInfo>();
            foreach (string tag in tagList)
            {
                HashSet<IIndexInfo> hs;
                if (!dic.TryGetValue(tag, out hs))
                {
                    // Empty results are cached too, so an unknown tag is searched for only once
                    // per database.
                    dic[tag] = hs = GetIndexList(databaseInfo, tag);
                }
                if (hs.Count > 0)
                {
                    set.UnionWith(hs);
                }
            }
            return set;
        }

        /// <summary>
        /// Find all indexes with matching reference
        /// </summary>
        private static HashSet<IIndexInfo> GetIndexList(IPelnemexDatabaseInfo databaseInfo, string tag)
        {
            var result = new HashSet<IIndexInfo>();
            foreach (var index in databaseInfo.IndexList)
            {
                foreach (IIndexTag indexTag in index.IndexTags)
                {
                    // An index joins the result when one of its index tags or its domain name tag
                    // equals the tag; the break stops after the first matching index tag.
                    if (indexTag.Text == tag && result.Contains(index) == false)
                    {
                        result.Add(index);
                        break;
                    }
                }
                if (index.DomainNameTag.Equals(tag) && result.Contains(index) == false)
                {
                    result.Add(index);
                }
            }
            return result;
        }

        /// <summary>
        /// Keyed by the database info object, then by tag text.
        /// </summary>
        private static readonly Dictionary<IPelnemexDatabaseInfo, Dictionary<string, HashSet<IIndexInfo>>> cache
            = new Dictionary<IPelnemexDatabaseInfo, Dictionary<string, HashSet<IIndexInfo>>>();
    }
}
