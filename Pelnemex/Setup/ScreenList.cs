/*
 * Serializable list of strings whose Clone returns a new ScreenList holding the same strings in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelnemex.Setup
{
	[Serializable]
	[CollectionDataContract]
	public class ScreenList : List<string>
	{
		#region Implementation of ICloneable
		public object Clone()
		{
			var clone = new ScreenList();
			foreach (var s in this)
				clone.Add(s);
			return clone;
		}
		#endregion
	}
}
