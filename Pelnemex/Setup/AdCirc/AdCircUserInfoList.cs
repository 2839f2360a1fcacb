namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// List AdCirc users in an ordered manner.
    /// </summary>
    public class AdCircUserInfoList : List<AdCircUserInfo>
    {
        /// <summary>
        /// Notification that an element is added or removed.
        /// </summary>
        public EventHandler ListChanged;

        /// <summary>
        /// Sort user list.
        /// </summary>
        public void Sort()
        {
            // Bubble sort: passes repeat until one makes no swap. The order comes from
            // AdCircUserInfo.CompareTo, and equal items keep their relative order.
            bool swapped;

            do
            {
                swapped = false;

                for (var i = 1; i < Count; i++)
                {
                    if (this[i].CompareTo(this[i - 1]) < 0)
                    {
                        var adcircUserInfo = this[i];
                        this[i] = this[i - 1];
                        this[i - 1] = adcircUserInfo;

                        swapped = true;
                    }
                }
            } while (swapped);
        }

        /// <summary>
        /// Add new element to the collection.
        /// Notification that the list has changed.
        /// </summary>
        /// <param name="adcircUserInfo"><see cref="AdCircUserInfo"/>New element to add.</param>
        public new void Add(AdCircUserInfo adcircUserInfo)
        {
            // This hides List.Add rather than overriding it, so ListChanged fires only when called
            // through an AdCircUserInfoList reference.
            base.Add(adcircUserInfo);

            if (ListChanged != null)
                ListChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Remove element from the collection.
        /// Notification that the list has changed.
        /// </summary>
        /// <param name="adcircUserInfo"><see cref="AdCircUserInfo"/>Element to be removed.</param>
        public new void Remove(AdCircUserInfo adcircUserInfo)
        {
            // ListChanged is raised even when the item was not in the list.
            base.Remove(adcircUserInfo);

            if (ListChanged != null)
                ListChanged(this, EventArgs.Empty);
        }
    }
}
