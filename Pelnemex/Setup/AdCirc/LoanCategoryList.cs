/*
 * Orders loan categories by Name with a bubble sort that repeats passes until one pass makes no
 * swap.
 */
namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;
    using Constants;

    /// <summary>
    /// List Loan Category in an ordered manner.
    /// </summary>
    public class LoanCategoryList : List<LoanCategory>
    {
        /// <summary>
        /// Sort the loan category list.
        /// </summary>
        public void Sort()
        {
            bool swapped;

            do
            {
                swapped = false;

                // Empty or one-item lists end after one pass.
                for (var i = 1; i < Count; i++)
                {
                    // Ordinal comparison uses character codes, so "Zone" sorts before "art"; equal
                    // names are never swapped, so they keep their order.
                    if (String.CompareOrdinal(this[i].Name, this[i - 1].Name) < 0)
                    {
                        var loanCategory = this[i];
                        this[i] = this[i - 1];
                        this[i - 1] = loanCategory;

                        swapped = true;
                    }
                }
            } while (swapped);
        }
    }
}
