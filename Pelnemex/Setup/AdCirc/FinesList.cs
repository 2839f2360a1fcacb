namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;
    using Constants;

    /// <summary>
    /// Class to hold a list of <see cref="FineInfo"/> in an ordered manner.
    /// </summary>
    [Serializable]
    public class FinesList : List<FineInfo>
    {
        /// <summary>
        /// Sort the list of Fines.
        /// </summary>
        public void Sort()
        {
            bool swapped;

            do
            {
                swapped = false;

                for (var i = 1; i < Count; i++)
                {
                    // Strict less-than keeps fines with equal Day in their original order. Passes
                    // repeat until one makes no swap.
                    if (this[i].Day < this[i - 1].Day)
                    {
                        var fineInfo = this[i];
                        this[i] = this[i - 1];
                        this[i - 1] = fineInfo;

                        swapped = true;
                    }
                }
            } while (swapped);
        }
    }
}
