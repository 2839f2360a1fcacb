/*
 * List of strings with a + operator that returns a new ordered union.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Setup
{
	[Serializable]
	public class StringList : List<string>
	{
	    #region Operator overloads
		/// <summary>
		/// Null operands count as empty; items of b not already present are appended, e.g. {x,y} +
		/// {y,z} gives {x,y,z}.
		/// </summary>
		public static StringList operator +(StringList a, StringList b)
		{
			var z = a == null ? new StringList() : new StringList(a);
			if (b != null)
				foreach (var s in b)
					if (!z.Contains(s))
						z.Add(s);
			return z;
		}
	    #endregion

        public StringList()
        {
        }

        public StringList(IEnumerable<string> collection) : base(collection)
        {
        }
    }
}
