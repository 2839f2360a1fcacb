using Pelnemex.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelnemex.Setup
{
    [Serializable, CollectionDataContract, KnownType(typeof(AccessInfo))]
    public class AccessInfoList : List<IAccessInfo>, IAccessInfoList, ICloneable
    {
        /// <summary>
        /// Clone all the members of the list.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            AccessInfoList accessInfoList = new AccessInfoList();
            foreach (IAccessInfo accessInfo in this)
            {
                accessInfoList.Add((IAccessInfo)((ICloneable)accessInfo).Clone());
            }
            return accessInfoList;
        }

        /// <summary>
        /// Default sort order is ascending.
        /// </summary>
        private int sortOrder = 1;

        /// <summary>
        /// Do a full comparison on the roles and rights.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int RightsCompare(IAccessInfo x, IAccessInfo y)
        {
            if (x.Rights == y.Rights)
            {
                return String.Compare(x.Role, y.Role);
            }
            if (x.Rights < y.Rights)
                return -1;
            return 1;
        }

        /// <summary>
        /// Compare by role.
        /// </summary>
        /// <param name="a">First IAccessInfo object.</param>
        /// <param name="b">Second IAccessInfo object.</param>
        /// <returns>Standard IComparable compare result.</returns>
        private int RoleComparison(IAccessInfo a, IAccessInfo b)
        {
            int compare = String.Compare(a.Role, b.Role);
            return sortOrder != 1 ? -compare : compare;
        }

        /// <summary>
        /// Compare by rights.
        /// </summary>
        /// <param name="a">First IAccessInfo object.</param>
        /// <param name="b">Second IAccessInfo object.</param>
        /// <returns>Standard IComparable compare result.</returns>
        private int RightsComparison(IAccessInfo a, IAccessInfo b)
        {
            int compare = this.RightsCompare(a, b);
            return sortOrder != 1 ? -compare : compare;
        }

        /// <summary>
        /// Sort by role.
        /// </summary>
        /// <param name="sortOrder">Sort order, 1=ascending -1=descending.</param>
        public void SortByRole(int sortOrder)
        {
            this.sortOrder = sortOrder;
            this.Sort(RoleComparison);
        }

        /// <summary>
        /// Sort by rights.
        /// </summary>
        /// <param name="sortOrder">Sort order, 1=ascending -1=descending.</param>
        public void SortByRights(int sortOrder)
        {
            this.sortOrder = sortOrder;
            this.Sort(RightsComparison);
        }
    }
}
