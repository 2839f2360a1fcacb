/*
 * Common base of all search pages. It holds the set functions and root flag and overloads
 * operators so that pages combine into SearchNode trees, with a null operand standing for an empty
 * search.
 */
#region Using directives

using System.Collections.Generic;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Newtonsoft.Json.Linq;

#endregion

namespace Pelnemex.Query {
    public abstract class SearchPage : ISearchPage {
        protected SearchPage() {
        }

        /// <summary>
        /// Starts as an empty list, so a fresh page renders without any set function wrapped around
        /// it.
        /// </summary>
        public List<SearchSetFunctions> SetFunctions { get; set; } = new List<SearchSetFunctions>();

        public bool IsRoot { get; set; }

        /// <summary>
        /// Or: if one operand is null the other is returned unchanged, and two nulls give null.
        /// </summary>
        public static SearchPage operator |(SearchPage lhs, SearchPage rhs) {
            if (lhs == null && rhs == null) {
                return null;
            }
            if (lhs == null && rhs != null) {
                return rhs;
            }
            if (lhs != null && rhs == null) {
                return lhs;
            }
            return new SearchNode(lhs, BooleanOperator.Or, rhs);
        }

        /// <summary>
        /// And, with the same null handling as Or, so a &amp; null is a.
        /// </summary>
        public static SearchPage operator &(SearchPage lhs, SearchPage rhs) {
            if (lhs == null && rhs == null) {
                return null;
            }
            if (lhs == null && rhs != null) {
                return rhs;
            }
            if (lhs != null && rhs == null) {
                return lhs;
            }
            return new SearchNode(lhs, BooleanOperator.And, rhs);
        }

        /// <summary>
        /// Not: a null left side gives null whatever the right side is, a - null is a, and two
        /// pages give an "and not" node.
        /// </summary>
        public static SearchPage operator -(SearchPage lhs, SearchPage rhs) {
            if (lhs == null && rhs == null) {
                return null;
            }
            if (lhs == null && rhs != null) {
                return null;
            }
            if (lhs != null && rhs == null) {
                return lhs;
            }
            return new SearchNode(lhs, BooleanOperator.Not, rhs);
        }

        /// <summary>
        /// When, returning the other operand if one side is null.
        /// </summary>
        public static SearchPage operator +(SearchPage lhs, SearchPage rhs) {
            if (lhs == null && rhs == null) {
                return null;
            }
            if (lhs == null && rhs != null) {
                return rhs;
            }
            if (lhs != null && rhs == null) {
                return lhs;
            }
            return new SearchNode(lhs, BooleanOperator.When, rhs);
        }

        /// <summary>
        /// WhenNot: as with subtraction, a null left side gives null and a null right side returns
        /// the left.
        /// </summary>
        public static SearchPage operator /(SearchPage lhs, SearchPage rhs) {
            if (lhs == null && rhs == null) {
                return null;
            }
            if (lhs == null && rhs != null) {
                return null;
            }
            if (lhs != null && rhs == null) {
                return lhs;
            }
            return new SearchNode(lhs, BooleanOperator.WhenNot, rhs);
        }

        public abstract JProperty ToJSon();
    }
}
