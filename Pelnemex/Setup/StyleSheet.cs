/*
 * Wraps a single style sheet path; ToString returns the path and Clone gives a separate copy.
 */
using System;

namespace Pelnemex.Setup
{
	[Serializable]
	public class StyleSheet
	{
	    #region Constructors

		public StyleSheet()
		{
			Path = string.Empty;
		}

		public StyleSheet(string path)
		{
			// Only this constructor trims; the Path setter stores values as given.
			Path = path.Trim();
		}
		#endregion

	    #region Properties

		public string Path { get; set; }

		#endregion

		#region Implementation of ICloneable
		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion

        #region Overrides of Object

        public override string ToString()
        {
            return Path;
        }
	    #endregion
    }
}
