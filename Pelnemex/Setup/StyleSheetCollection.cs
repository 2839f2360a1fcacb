/*
 * A list of style sheets that round-trips through a semicolon-separated string: ToString joins the
 * paths and FromString replaces the contents, so "a.css; b.css;;" gives a.css and b.css, with
 * blank parts dropped and paths trimmed.
 */
using System;
using System.Collections.Generic;

namespace Pelnemex.Setup
{
	[Serializable]
	public class StyleSheetCollection : List<StyleSheet>
	{
		#region Constructors
		public StyleSheetCollection()
		{
		}

		#endregion

		#region Implementation of ICloneable
		public object Clone()
		{
			var clone = new StyleSheetCollection();
			foreach (var styleSheet in this)
				clone.Add((StyleSheet)styleSheet.Clone());
			return clone;
		}
		#endregion

		public override string ToString()
		{
			return string.Join(";", this);
		}

		public void FromString(string list)
		{
			Clear();
			foreach (var path in list.Split(';'))
				if (!string.IsNullOrWhiteSpace(path))
					Add(new StyleSheet(path));
		}
	}
}
